// Stand-in for LibLogicalAccess, the RFID/NFC reader library (a device library, not served).
// It offers the "PCSC" provider. The readers attached are named by the environment variable
// LLA_READERS (comma-separated; unset: one reader, "PCSC Reader 0"; empty: no reader). Each reader
// holds one card, whose chip identifier is the hex in LLA_CARD (unset: 04A224C2D35E80; empty: no
// card, so waiting for one times out). The card answers the PC/SC GET DATA command (FF CA 00 00 Le)
// with the first Le bytes of its identifier (Le 00: all of it); each answer ends with its status
// word, and one other than 90 00 is raised as CustomException.
using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>The readers attached to this machine, from LLA_READERS.</summary>
        internal static string[] AttachedReaders()
        {
            var readers = Environment.GetEnvironmentVariable("LLA_READERS");
            return readers == null
                ? new[] { "PCSC Reader 0" }
                : readers.Split(',').Select(r => r.Trim()).Where(r => r.Length > 0).ToArray();
        }

        /// <summary>The identifier of the card on the readers, from LLA_CARD; null when there is none.</summary>
        internal static byte[]? CardIdentifier()
        {
            var card = Environment.GetEnvironmentVariable("LLA_CARD");
            return card == null ? new byte[] { 0x04, 0xA2, 0x24, 0xC2, 0xD3, 0x5E, 0x80 }
                : card.Length == 0 ? null : Convert.FromHexString(card);
        }
    }

    public class ReaderProvider : IDisposable
    {
        private readonly List<ReaderUnit> _readers = new List<ReaderUnit>();

        public ReaderProvider(string name) { Name = name; }

        public string Name { get; }

        /// <summary>Lists one unit for each reader attached now.</summary>
        public void refreshReaderList()
        {
            _readers.Clear();
            _readers.AddRange(LibraryManager.AttachedReaders().Select(r => new Reader.PCSCReaderUnit(r, Name)));
        }

        public IEnumerable<ReaderUnit> getReaderList() => _readers;

        /// <summary>The provider's default unit, which takes the first reader the system offers.</summary>
        public ReaderUnit createReaderUnit() => new Reader.PCSCReaderUnit(string.Empty, Name);

        public void release() => _readers.Clear();

        public void Dispose() => release();
    }

    public class ReaderUnit : IDisposable
    {
        private readonly string _name;
        private readonly string _type;
        private string? _reader;
        private byte[]? _card;
        private Chip? _chip;
        private string _cardType = "GenericTag";

        public ReaderUnit(string name, string type) { _name = name; _type = type; }

        public string getName() => _name;
        public string getConnectedName() => _reader ?? string.Empty;
        public string getRPType() => _type;

        /// <summary>False when the unit's reader (for the default unit, any reader) is not attached.</summary>
        public bool connectToReader()
        {
            var readers = LibraryManager.AttachedReaders();
            _reader = _name.Length == 0 ? readers.FirstOrDefault() : readers.FirstOrDefault(r => r == _name);
            return _reader != null;
        }

        public void disconnectFromReader()
        {
            _reader = null;
            _chip = null;
        }

        /// <summary>Connects to the card found by the last wait for insertion.</summary>
        public bool connect()
        {
            _chip = _reader != null && _card != null ? new Chip(_cardType, _card) : null;
            return _chip != null;
        }

        public bool reconnect(int action) => connect();
        public void disconnect() => _chip = null;
        public bool isConnected() => _chip != null;
        public Chip? getSingleChip() => _chip;
        public void setCardType(string cardType) => _cardType = cardType;

        /// <summary>True at once when the reader holds a card; otherwise waits up to the given milliseconds.</summary>
        public bool waitInsertion(uint maxwait)
        {
            _card = _reader != null ? LibraryManager.CardIdentifier() : null;
            if (_card == null)
            {
                Thread.Sleep((int)maxwait);
            }
            return _card != null;
        }

        /// <summary>Once the unit let go of the card, the card counts as removed at once.</summary>
        public bool waitRemoval(uint maxwait)
        {
            if (_chip != null)
            {
                Thread.Sleep((int)maxwait);
            }
            return _chip == null;
        }

        public void Dispose() => disconnectFromReader();
    }

    public class DataTransport
    {
        public ByteVector? LastResult { get; set; }
        public ByteVector? getLastResult() => LastResult;
    }

    public class ReaderCardAdapter
    {
        private readonly Chip _chip;
        private readonly DataTransport _transport = new DataTransport();

        public ReaderCardAdapter(Chip chip) { _chip = chip; }

        public DataTransport getDataTransport() => _transport;

        /// <summary>The card's whole answer, status word last; an error status is raised as CustomException.</summary>
        public ByteVector sendCommand(ByteVector command)
        {
            var answer = _chip.Answer(command.ToArray());
            _transport.LastResult = new ByteVector(answer);
            if (answer[answer.Length - 2] != 0x90 || answer[answer.Length - 1] != 0x00)
            {
                throw new CustomException($"The card answered {Convert.ToHexString(answer, answer.Length - 2, 2)}.");
            }
            return new ByteVector(answer);
        }
    }

    public class Commands
    {
        private readonly ReaderCardAdapter _adapter;
        public Commands(Chip chip) { _adapter = new ReaderCardAdapter(chip); }
        public ReaderCardAdapter getReaderCardAdapter() => _adapter;
    }

    public class Chip
    {
        private readonly string _cardType;
        private readonly byte[] _identifier;

        public Chip(string cardType, byte[] identifier) { _cardType = cardType; _identifier = identifier; }

        public string getCardType() => _cardType;
        public ByteVector getChipIdentifier() => new ByteVector(_identifier);
        public Commands getCommands() => new Commands(this);

        /// <summary>The card's answer to one command.</summary>
        internal byte[] Answer(byte[] apdu)
        {
            if (apdu.Length != 5)
                return new byte[] { 0x67, 0x00 };
            if (apdu[0] != 0xFF)
                return new byte[] { 0x6E, 0x00 };
            if (apdu[1] != 0xCA)
                return new byte[] { 0x6D, 0x00 };
            if (apdu[2] != 0x00 || apdu[3] != 0x00)
                return new byte[] { 0x6B, 0x00 };
            var length = apdu[4] == 0 ? _identifier.Length : apdu[4];
            if (length > _identifier.Length)
                return new byte[] { 0x6C, (byte)_identifier.Length };
            return _identifier.Take(length).Concat(new byte[] { 0x90, 0x00 }).ToArray();
        }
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
