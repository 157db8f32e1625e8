// Stand-in for LibLogicalAccess, the RFID/NFC reader library (a device library, not served).
// It offers the "PCSC" provider with one default reader unit. No reader hardware is reachable
// here, so the unit connects to its reader but never sees a card: waiting for a card times out,
// and card calls fail as they do with an empty reader.
using System;
using System.Collections.Generic;
using System.Threading;

namespace LibLogicalAccess
{
    /// <summary>An error raised by the library.</summary>
    public class LibLogicalAccessException : Exception
    {
        public LibLogicalAccessException(string message) : base(message) { }
    }

    /// <summary>An error answered by a card or a reader command.</summary>
    public class CustomException : LibLogicalAccessException
    {
        public CustomException(string message) : base(message) { }
    }

    /// <summary>A byte buffer exchanged with readers and cards.</summary>
    public class ByteVector : List<byte>
    {
        public ByteVector() { }
        public ByteVector(byte[] data) : base(data) { }
    }

    /// <summary>The entry point listing the reader providers.</summary>
    public class LibraryManager
    {
        private static readonly LibraryManager _instance = new LibraryManager();
        private static readonly string[] _providers = { "PCSC" };

        public static LibraryManager getInstance() => _instance;

        public IEnumerable<string> getAvailableReaders() => _providers;

        /// <summary>Null for an unknown provider name.</summary>
        public ReaderProvider? getReaderProvider(string name)
            => Array.IndexOf(_providers, name) >= 0 ? new ReaderProvider(name) : null;
    }

    public class ReaderProvider : IDisposable
    {
        private readonly List<ReaderUnit> _readers = new List<ReaderUnit>();

        public ReaderProvider(string name) { Name = name; }

        public string Name { get; }

        /// <summary>No reader is attached to this machine, so the list stays empty.</summary>
        public void refreshReaderList() => _readers.Clear();

        public IEnumerable<ReaderUnit> getReaderList() => _readers;

        /// <summary>The provider's default unit, which takes whatever reader the system offers.</summary>
        public ReaderUnit createReaderUnit() => new Reader.PCSCReaderUnit(string.Empty, Name);

        public void release() => _readers.Clear();

        public void Dispose() => release();
    }

    public class ReaderUnit : IDisposable
    {
        private readonly string _name;
        private readonly string _type;
        private bool _readerConnected;
        private string _cardType = "GenericTag";

        public ReaderUnit(string name, string type) { _name = name; _type = type; }

        public string getName() => _name;
        public string getConnectedName() => _readerConnected ? _name : string.Empty;
        public string getRPType() => _type;

        public bool connectToReader() => _readerConnected = true;
        public void disconnectFromReader() => _readerConnected = false;

        /// <summary>No card is ever present.</summary>
        public bool connect() => false;
        public bool reconnect(int action) => false;
        public void disconnect() { }
        public bool isConnected() => false;
        public Chip? getSingleChip() => null;
        public void setCardType(string cardType) => _cardType = cardType;

        /// <summary>Waits up to the given milliseconds; no card arrives.</summary>
        public bool waitInsertion(uint maxwait) { Thread.Sleep((int)maxwait); return false; }

        /// <summary>With no card on the reader, the card counts as removed at once.</summary>
        public bool waitRemoval(uint maxwait) => true;

        public void Dispose() => disconnectFromReader();
    }

    public class DataTransport
    {
        public ByteVector? LastResult { get; set; }
        public ByteVector? getLastResult() => LastResult;
    }

    public class ReaderCardAdapter
    {
        private readonly DataTransport _transport = new DataTransport();
        public DataTransport getDataTransport() => _transport;

        /// <summary>No card answers here, so every command fails.</summary>
        public ByteVector sendCommand(ByteVector command) => throw new CustomException("No card answered the command.");
    }

    public class Commands
    {
        private readonly ReaderCardAdapter _adapter = new ReaderCardAdapter();
        public ReaderCardAdapter getReaderCardAdapter() => _adapter;
    }

    public class Chip
    {
        private readonly string _cardType;
        private readonly byte[] _identifier;

        public Chip(string cardType, byte[] identifier) { _cardType = cardType; _identifier = identifier; }

        public string getCardType() => _cardType;
        public ByteVector getChipIdentifier() => new ByteVector(_identifier);
        public Commands getCommands() => new Commands();
    }
}

namespace LibLogicalAccess.Reader
{
    public class PCSCReaderUnitConfiguration
    {
        public bool SkipCSN { get; private set; }
        public void setSkipCSN(bool skip) => SkipCSN = skip;
    }

    public class PCSCReaderUnit : ReaderUnit
    {
        private PCSCReaderUnitConfiguration _configuration = new PCSCReaderUnitConfiguration();

        public PCSCReaderUnit(string name, string type) : base(name, type) { }

        public PCSCReaderUnitConfiguration getPCSCConfiguration() => _configuration;
        public void setConfiguration(PCSCReaderUnitConfiguration configuration) => _configuration = configuration;
    }
}
