/*
 * Extends the worker credential with a dynamic DisplayData bag that views can bind to by field
 * name. UpdateDisplayDataFields first builds one typed placeholder per data field, chosen from the
 * field's rendering override or its data type. The UpdateDisplayDataValue overloads then overwrite
 * only keys that already exist, decoding hex image data into a thumbnail and replacing other
 * placeholders with text. FromServerCredential runs both steps in that order on a fresh bag, and
 * later value updates rely on the keys it created.
 */
using System.Dynamic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Client.Data;

public class ClientWorkerCredential : WorkerCredentialBase
{
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    
    /// <summary>
    /// Excluded from System.Text.Json serialization, so the bag is never written or read by that
    /// serializer.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public ExpandoObject DisplayData
    {
        get;
        set;
    }
    
    public bool HasUserInputs
    {
        get;
        set;
    }

    public int Dpi
    {
        get;
        set;
    } = 300;

    /// <summary>
    /// The bag must exist before UpdateDisplayData, because the field pass casts DisplayData to a
    /// dictionary and adds to it.
    /// </summary>
    public static ClientWorkerCredential FromServerCredential(CredentialBase serverCred)
    {
        var wc = new ClientWorkerCredential();
        WorkerCredentialBase.FromServerCredential(wc, serverCred);
        wc.DisplayData = new ExpandoObject();
        wc.UpdateDisplayData(serverCred.Data);

        return wc;
    }

    public void UpdateDisplayData(IEnumerable<CredentialDataValue> data)
    {
        UpdateDisplayDataFields(data);
        UpdateDisplayDataValues(data);
    }

    public void UpdateDisplayDataFields(IEnumerable<CredentialDataValue> data)
    {
        // Reset first so the flag reflects only this data set; any textInput field turns it back
        // on.
        HasUserInputs = false;
        var dataDic = DisplayData as IDictionary<string, object>;
        foreach (var item in data)
        {
            if (item.DataField != null)
            {
                // Removing an existing key lets the pass run again without Add throwing on a
                // duplicate; if the same name appears twice in data, the later item's placeholder
                // wins.
                if (dataDic.ContainsKey(item.DataField.Name))
                {
                    dataDic.Remove(item.DataField.Name);
                }
                if (!string.IsNullOrEmpty(item.DataField.OverrideRendering))
                {
                    switch (item.DataField.OverrideRendering)
                    {
                        case "hide":
                            // Hidden fields were removed above and are not re-added, so the key
                            // stays absent and later value updates for it are ignored.
                            continue;
                        case "image":
                            // A 1x1 black-and-white placeholder gives the image slot a thumbnail
                            // before any data arrives; UpdateDisplayDataValue sets the real one.
                            var thumbnail = BitmapSource.Create(1, 1, 1, 1, System.Windows.Media.PixelFormats.BlackWhite, null, new byte[1], 1);
                            var image = new CredentialImage()
                            {
                                Thumbnail = thumbnail
                            };
                            dataDic.Add(item.DataField.Name, image);
                            break;
                        case "textInput":
                            dataDic.Add(item.DataField.Name, new StringBuilder());
                            HasUserInputs = true;
                            break;
                    }
                    // Overridden fields skip the type-based choice below; an override value other
                    // than the three listed leaves the key absent.
                    continue;
                }
                switch (item.DataField.DataType)
                {
                    case DataFieldType.Integer:
                        dataDic.Add(item.DataField.Name, 0L);
                        break;
                    case DataFieldType.Unsigned:
                        dataDic.Add(item.DataField.Name, 0UL);
                        break;
                    case DataFieldType.Blob:
                        dataDic.Add(item.DataField.Name, new byte[0]);
                        break;
                    case DataFieldType.Printing:
                        // Client-updatable printing fields start as false; others fall through to
                        // default and show their value as it is.
                        if (item.DataField.AllowUpdateByClient)
                        {
                            dataDic.Add(item.DataField.Name, false);
                        }
                        else
                        {
                            goto default;
                        }
                        break;
                    default:
                        dataDic.Add(item.DataField.Name, item.Value ?? string.Empty);
                        break;
                }
            }
        }
    }

    public void UpdateDisplayDataValues(IEnumerable<CredentialDataValue> data)
    {
        var dataDic = DisplayData as IDictionary<string, object>;
        if (dataDic != null)
        {
            foreach (var item in data)
            {
                UpdateDisplayDataValue(dataDic, item);
            }
        }
    }

    public void UpdateDisplayDataValue(CredentialDataValue dv)
    {
        var dataDic = DisplayData as IDictionary<string, object>;
        if (dataDic != null)
        {
            UpdateDisplayDataValue(dataDic, dv);
        }
    }

    protected void UpdateDisplayDataValue(IDictionary<string, object> dataDic, CredentialDataValue dv)
    {
        if (dv.DataField == null)
        {
            return;
        }
        var k = dv.DataField.Name;
        var v = dv.Value?.ToString();
        UpdateDisplayDataValue(dataDic, k, v);
    }

    public void UpdateDisplayDataValue(string k, string v)
    {
        var dataDic = DisplayData as IDictionary<string, object>;
        if (dataDic != null)
        {
            UpdateDisplayDataValue(dataDic, k, v);
        }
    }

    protected void UpdateDisplayDataValue(IDictionary<string, object> dataDic, string k, string v)
    {
        // Only keys made by UpdateDisplayDataFields are updated, and a null or empty value leaves
        // the current entry untouched, so a field cannot be cleared this way.
        if (dataDic.ContainsKey(k) && !string.IsNullOrEmpty(v))
        {
            if (dataDic[k] is CredentialImage image)
            {
                try
                {
                    // Hex text becomes bytes, for example "0A1B" gives two bytes; malformed hex
                    // throws into the catch below and the old thumbnail is kept.
                    byte[] bitmapData = Convert.FromHexString(v);
                    // Set before decoding, so if the bitmap decode then fails, the image holds the
                    // new bytes with the old thumbnail.
                    image.OriginalBytes = bitmapData;
                    using (var stream = new MemoryStream(bitmapData))
                    {
                        var frame = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        BitmapSource thumb = frame;
                        if (frame != null && frame.Width > 256)
                        {
                            // Shrinks wider images to 256 units wide while keeping the aspect
                            // ratio; a frame 1024 wide gives scale 0.25. Narrower frames are used
                            // unscaled.
                            var scale = 256 / frame.Width;
                            var thumbxform = new TransformedBitmap();
                            thumbxform.BeginInit();
                            thumbxform.Source = frame;
                            thumbxform.Transform = new ScaleTransform(scale, scale);
                            thumbxform.EndInit();
                            thumb = thumbxform;
                        }
                        image.Thumbnail = thumb;
                    }
                    dataDic[k] = image;
                }
                catch (Exception ex)
                {
                    log.Error("Field Value to Bitmap conversion error.", ex);
                }
            }
            else if (dataDic[k] is StringBuilder sb)
            {
                dataDic[k] = new StringBuilder(v);
            }
            else if (dataDic[k] is byte[])
            {
                // Blob values arrive as hex text, which replaces the empty placeholder as is.
                dataDic[k] = v;
            }
            else
            {
                // Numeric, boolean and plain placeholders are replaced by the text, so after the
                // first value the entry is a string.
                dataDic[k] = v;
            }
        }
    }
}
