namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;

using signotec.STPadLibNet;

//
// This class is a wrapper class for convenient access to device properties
//

public class SignPad
{
    private readonly STPadLib _stPad;
    private readonly int _index = -1;       // device index
    private readonly string _serial = "";	// serial number
    private int _padType;		// pad type
    private int _connectionType;// connection type
    private int _fwMajor;       // firmware version - major
    private int _fwMinor;       // firmware version - minor
    private bool _open;		// true if communication is open

    /// <summary>
    ///   Constructor for initialization
    ///   The parameter index is the device index (NOT the pad type) 
    /// </summary>
    public SignPad(STPadLib stPad, int index)
    {
        _stPad = stPad;
        _index = index;

        // The library fills the serial and pad type through ref arguments, so these readonly
        // fields are assigned here, inside the constructor.
        _stPad.DeviceGetInfo(ref _serial, ref _padType, index);

        _connectionType = _stPad.DeviceGetConnectionType(index);
        var sVersion = _stPad.DeviceGetVersion(index);

        // The version needs at least two dot-separated parts. "1.8.3" gives major 1 and minor 8.
        // With fewer parts both stay 0 and every IsFirmware check fails. A part that is not a
        // number makes int.Parse throw.
        var tokens = sVersion.Split('.');
        if(tokens != null && tokens.Length > 1)
        {
            _fwMajor = int.Parse(tokens[0]);
            _fwMinor = int.Parse(tokens[1]);
        }
    }

    /// <summary>
    ///   Pad type
    /// </summary>
    public int PadType => _padType;

    /// <summary>
    ///   Pad model
    /// </summary>
    public PadModel PadModel
    {
        // Throws for any pad type not listed, so every capability property built on PadModel
        // throws too. PadName and ConnectionName fall back to text instead.
        get
        {
            return PadType switch
            {
                1 or 2 => PadModel.Sigma,
                11 or 12 => PadModel.Omega,
                15 or 16 => PadModel.Gamma,
                21 or 22 or 23 => PadModel.Delta,
                31 or 32 or 33 => PadModel.Alpha,
                _ => throw new Exception("This pad type is not supported by this demo application!"),
            };
        }
    }

    /// <summary>
    ///   Pad name
    /// </summary>
    public string PadName
    {
        get
        {
            return _padType switch
            {
                1 => "Sigma HID",
                2 => "Sigma Serial",
                11 => "Omega HID",
                12 => "Omega Serial",
                15 => "Gamma USB",
                16 => "Gamma Serial",
                21 => "Delta USB",
                22 => "Delta Serial",
                23 => "Delta IP",
                31 => "Alpha USB",
                32 => "Alpha Serial",
                33 => "Alpha IP",
                _ => "Unkown pad type " + _padType.ToString(),
            };
        }
    }

    /// <summary>
    ///   Connection name
    /// </summary>
    public string ConnectionName
    {
        get
        {
            // COM and IP cases ask the library on every read rather than caching.
            return _connectionType switch
            {
                0 => "HID",
                1 => "USB",
                2 => string.Format("COM{0}", _stPad.DeviceGetComPort(_index)),
                3 => _stPad.DeviceGetIPAddress(_index),
                _ => "Unkown connection type " + _connectionType.ToString(),
            };
        }
    }

    /// <summary>
    ///   Pad is connected via USB
    /// </summary>
    public bool USB => _connectionType == 1;

    /// <summary>
    ///   Pad is connected via IP
    /// </summary>
    public bool IP => _connectionType == 3;

    /// <summary>
    ///   serial number of pad
    /// </summary>
    public string Serial => _serial;

    /// <summary>
    ///   Returns true if connection is faster than serial.
    /// </summary>
    public bool FastConnection => USB || PadModel == PadModel.Sigma || ((PadModel == PadModel.Delta || PadModel == PadModel.Alpha) && IP);

    /// <summary>
    ///   Pad firmware
    /// </summary>
    public string Firmware => string.Format("{0}.{1}", _fwMajor, _fwMinor);

    /// <summary>
    ///   Pen width
    /// </summary>
    public int DefaultPenWidth
    {
        get
        {
            var padModel = PadModel;
            if(padModel == PadModel.Omega || padModel == PadModel.Gamma || padModel == PadModel.Delta)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }
    }


    /// <summary>
    ///   Default Font Size
    /// </summary>
    public int DefaultFontSize
    {
        get
        {
            var padModel = PadModel;
            if(padModel == PadModel.Sigma)
            {
                return 20;
            }
            else
            {
                return 40;
            }
        }
    }

    /// <summary>
    ///   does the pad have a color display ?
    /// </summary>
    public bool HasColorDisplay
    {
        get
        {
            var padModel = PadModel;
            if((padModel == PadModel.Omega) || (padModel == PadModel.Gamma) || (padModel == PadModel.Delta) || (padModel == PadModel.Alpha))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    ///   Does the pad have a b/w or color display that supports scrolling?
    /// </summary>
    public bool SupportsVerticalScrolling
    {
        get
        {
            var padModel = PadModel;
            // Alpha supports vertical scrolling only from firmware 1.8.
            if(padModel == PadModel.Omega || padModel == PadModel.Gamma || padModel == PadModel.Delta || (padModel == PadModel.Alpha && IsFirmware(1, 8)))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    ///   Does the pad have a color display that support active scrolling?
    /// </summary>
    public bool SupportsHorizontalScrolling
    {
        get
        {
            return PadModel == PadModel.Alpha && IsFirmware(1, 8);
        }
    }

    /// <summary>
    ///   Does the pad have a color display that support touch scrolling?
    /// </summary>
    public bool SupportsPenScrolling
    {
        get
        {
            return PadModel == PadModel.Delta;
        }
    }
    
    /// <summary>
    ///   Pad supports service menu
    /// </summary>
    public bool SupportsServiceMenu
    {
        get
        {
            var padModel = PadModel;
            // Gamma needs firmware 1.6 or newer; Delta and Alpha always qualify.
            if(((padModel == PadModel.Gamma) && (IsFirmware(1, 6))) || ((padModel == PadModel.Delta) || (padModel == PadModel.Alpha)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    
    /// <summary>
    ///   Pad supports RSA
    /// </summary>
    public bool SupportsRSA
    {
        get
        {
            return PadModel switch
            {
                PadModel.Sigma => IsFirmware(1, 16),
                PadModel.Omega => IsFirmware(1, 25),
                PadModel.Gamma or PadModel.Delta or PadModel.Alpha => true,
                _ => false,
            };
        }
    }

    /// <summary>
    ///   Pad supports signing of captured coordinate data?
    /// </summary>
    public bool SupportsContentSigning
    {
        get
        {
            return PadModel switch
            {
                PadModel.Sigma => IsFirmware(1, 16),
                PadModel.Omega => IsFirmware(1, 25),
                PadModel.Gamma or PadModel.Delta => true,
                PadModel.Alpha => IsFirmware(1, 8),
                _ => false,
            };
        }
    }

    /// <summary>
    ///   Pad supports signing of captured coordinate data with H2 algorithm?
    /// </summary>
    public bool SupportsH2ContentSigning
    {
        get
        {
            return PadModel switch
            {
                PadModel.Sigma => IsFirmware(1, 21),
                PadModel.Omega => IsFirmware(1, 31),
                PadModel.Gamma or PadModel.Delta => true,
                PadModel.Alpha => IsFirmware(1, 8),
                _ => false,
            };
        }
    }

    /// <summary>
    ///   Is communication of device open
    /// </summary>
    public bool Open => _open;

    /// <summary>
    ///   Checks the pad firmware against the given value
    /// </summary>
    private bool IsFirmware(int fwMajor, int fwMinor)
    {
        if((_fwMajor > fwMajor) || ((_fwMajor == fwMajor) && (_fwMinor >= fwMinor)))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    ///   Opens the communication with the device
    /// </summary>
    public void DeviceOpen()
    {
        // Calling this while open is a no-op, so the disconnect handler is subscribed only once
        // per open.
        if(_stPad == null || _open)
        {
            return;
        }

        // If the library throws here, _open stays false and no handler is registered.
        _stPad.DeviceOpen(_index);
        _open = true;

        // register derived event handler
        _stPad.DeviceDisconnected += STPad_DeviceDisconnected;
    }

    /// <summary> 
    ///   Closes the communication with the device
    /// </summary>
    public void DeviceClose()
    {
        if(_stPad == null || !_open)
        {
            return;
        }

        try
        {
            _stPad.DeviceClose(_index);
            
            // unregister derived event handler
            _stPad.DeviceDisconnected -= STPad_DeviceDisconnected;
            _open = false;
        }
        catch (STPadException exc)
        {
            // ignore "not open" (-5) and "communication error" (-22) errors if device is not connected
            if(exc.ErrorCode == -5 ||
               exc.ErrorCode == -22)
            {
                return;
            }

            throw;
        }
    }

    /// <summary>
    ///   handles the external disconnection of the pad
    /// </summary>
    private void STPad_DeviceDisconnected(object sender, DeviceDisconnectedEventArgs e)
    {
        // check index
        if(e.index == _index)
        {
            _open = false;
        }
    }
}
