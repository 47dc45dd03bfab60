/*
 * Holds one device's settings for editing in a WinForms property grid and converts them to and
 * from a hex byte layout that the device uses. The setters clamp each numeric value into its
 * range, and the NMEA output switches share one bit mask. encodeSettings builds a "sett=" hex line
 * from the current values. decodeSettings reads a JSON object whose "sett" field holds the same
 * layout in hex, with product and version bytes in front. The two string converters limit the
 * Type1 and Type2 grid entries to the names that the encoder and decoder map to numeric codes.
 */
using System;

using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Diagnostics;
using System.Linq;

namespace FlyBeeperService
{
    /// <summary>
    /// Editable settings object shown in a property grid, with the grid opening on Name; its
    /// backing fields are what encodeSettings and decodeSettings read and write as single bytes.
    /// </summary>
    [DefaultPropertyAttribute("Name")]
    public class DevProperty
    {
        private string _name;
        private int _type1TrackTimeout;
        private int _type2TrackTimeout;
        private int _nameTimeout;
        private int _hwInfoTimeout;
        private int _txPower;
        /// <summary>
        /// Product and version bytes are filled only by decodeSettings, and no setter exposes them,
        /// so they stay 0 on a newly constructed object.
        /// </summary>
        private int _major, _minor, _micro, _product;
        /// <summary>
        /// Bit mask behind the five SerialNMEA_* switches: 1 POV, 2 PRS, 4 PLAA, 8 GPS, 16 FBFAN;
        /// it is sent as one byte.
        /// </summary>
        private int _nmeaOutputFormats;
        private int _fanet_target_type;
        private int _type1SpeedLimit;
        private int _type1SpeedAvgTime;
        /// <summary>
        /// Stored in units of 10 ms, so 20 here means 200 ms through SerialPressureTimeOut.
        /// </summary>
        private int _serialPressureTimeOut;
        private int _time_offset;

        /// <summary>
        /// Maps the product byte read by decodeSettings to a display name; 0xF1 is the only value
        /// with a name.
        /// </summary>
        [Category("ID Settings"),
        DescriptionAttribute("Firmware product name")]
        public string FirmwareProductName
        {
            get
            {
                if (_product == 0xF1) return "FlyBeeper F1";
                return "not defined";
            }
        }

        [Category("ID Settings"),
        DescriptionAttribute("Firmware device version"),
        DefaultValue("v0.0.0")]
        public string FirmwareVersion
        {
            // Major and minor come from the two nibbles of one byte and micro from the next, so
            // bytes 0x12 and 0x03 show as "v1.2.3".
            get
            {
                return String.Format("v{0}.{1}.{2}", _major, _minor, _micro);
            }
        }

        [Category("ID Settings"),
        DescriptionAttribute("Name of the customer"),
        DefaultValue("Sylevan.eu")]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Truncates before trimming, so a 30-character name keeps its first 25 characters
                // and may end up shorter if those end in spaces; this keeps the name inside the
                // 26-byte field that encodeSettings pads.
                if (value.Length > 25)
                {
                    _name = value.Substring(0, 25).Trim();
                }
                else
                {
                    _name = value.Trim();
                }

            }
        }

        /// <summary>
        /// The converter gives a drop-down list, and only names it lists have a nonzero code in
        /// encodeSettings; anything else, including "Other", is encoded as 00.
        /// </summary>
        [Category("Activity")]
        [DefaultValue("Walking")]
        [DescriptionAttribute("Type of movement at low speeds")]
        [TypeConverter(typeof(Type1StringConverter))]
        public string Type1 { get; set; }

        [Category("Activity")]
        [DefaultValue("Paraglider")]
        [DescriptionAttribute("Type of movement at hi speeds")]
        [TypeConverter(typeof(Type2StringConverter))]
        public string Type2 { get; set; }

        [Category("FANET")]
        [DefaultValue(22)]
        [DescriptionAttribute("Transmitter power, [0-22] dBm ")]
        public int TxPower
        {
            get
            {
                return _txPower;
            }
            set
            {
                // Assigns first and then clamps into 1–22, so 30 becomes 22 and 0 becomes 1; the
                // timeout and speed setters below follow the same pattern with their own limits.
                _txPower = value;
                if (value > 22)
                {
                    _txPower = 22;
                }
                if (value < 1)
                {
                    _txPower = 1;
                }
            }
        }

        [Category("FANET")]
        [DefaultValue(60)]
        [Description("Delay between transmission track info in Type 1 mode, [1-255] sec")]
        public int Type1TrackTimeout
        {
            get
            {
                return _type1TrackTimeout;
            }
            set
            {
                // Clamped to 1–255 so that the value fits the single byte that encodeSettings
                // writes with "X2".
                _type1TrackTimeout = value;
                if (value > 255)
                {
                    _type1TrackTimeout = 255;
                }
                if (value < 1)
                {
                    _type1TrackTimeout = 1;
                }
            }
        }

        [Category("FANET")]
        [DefaultValue(5)]
        [Description("Delay between transmission track info in Type 2 mode, [1-255] sec")]
        public int Type2TrackTimeout
        {
            get
            {
                return _type2TrackTimeout;
            }
            set
            {
                _type2TrackTimeout = value;
                if (value > 255)
                {
                    _type2TrackTimeout = 255;
                }
                if (value < 1)
                {
                    _type2TrackTimeout = 1;
                }
            }
        }

        [Category("FANET")]
        [DefaultValue(5)]
        [Description("Delay between transmission device name, [1-60] min")]
        public int NameTimeout
        {
            get
            {
                return _nameTimeout;
            }
            set
            {
                _nameTimeout = value;
                if (value > 60)
                {
                    _nameTimeout = 60;
                }
                if (value < 1)
                {
                    _nameTimeout = 1;
                }
            }
        }

        [Category("FANET")]
        [DefaultValue(30)]
        [Description("Delay between transmission hardware info, [1-60] min")]
        public int HwInfoTimeout
        {
            get
            {
                return _hwInfoTimeout;
            }
            set
            {
                _hwInfoTimeout = value;
                if (value > 60)
                {
                    _hwInfoTimeout = 60;
                }
                if (value < 1)
                {
                    _hwInfoTimeout = 1;
                }
            }
        }

        [Category("Activity")]
        [DefaultValue(10)]
        [Description("Speed limit to switch to Type 2 mode, [1-255] km/h")]
        public int Type1SpeedLimit
        {
            get
            {
                return _type1SpeedLimit;
            }
            set
            {
                _type1SpeedLimit = value;
                if (value > 255)
                {
                    _type1SpeedLimit = 255;
                }
                if (value < 1)
                {
                    _type1SpeedLimit = 1;
                }
            }
        }

        [Category("Activity")]
        [DefaultValue(8)]
        [Description("Averaging speed duration to get Type1SpeedLimit, [1-255] sec")]
        public int Type1SpeedAvgTime
        {
            get
            {
                return _type1SpeedAvgTime;
            }
            set
            {
                _type1SpeedAvgTime = value;
                if (value > 255)
                {
                    _type1SpeedAvgTime = 255;
                }
                if (value < 1)
                {
                    _type1SpeedAvgTime = 1;
                }
            }
        }

        #region Output NMEA MESSAGES format

        [Category("Serial")]
        [DefaultValue(true)]
        [Description("Output NMEA POV message via Bluetooth and serial port. POV message contains preassure and battery level information. Send if true")]
        public bool SerialNMEA_POV
        {
            get
            {
                // Each NMEA switch reads and writes one bit of the shared mask and leaves the
                // other bits as they are.
                return ((_nmeaOutputFormats & 1) != 0);
            }
            set
            {
                if (value == true)
                {
                    _nmeaOutputFormats |= 1;
                }
                else
                {
                    // Clears only bit 1 by ANDing with its complement.
                    _nmeaOutputFormats &= ~1;
                }
            }
        }

        [Category("Serial")]
        [DefaultValue(true)]
        [Description("Output NMEA PRS message via Bluetooth and serial port. PRS message contains preassure information. Send if true")]
        public bool SerialNMEA_PRS
        {
            get
            {
                return ((_nmeaOutputFormats & 2) != 0);
            }
            set
            {
                if (value == true)
                {
                    _nmeaOutputFormats |= 2;
                }
                else
                {
                    _nmeaOutputFormats &= ~2;
                }
            }
        }

        [Category("Serial")]
        [DefaultValue(true)]
        [Description("Output NMEA PLAA message via Bluetooth and serial port. PLAA message contains FLARM information about each aircraft that send fanet packets of it's location. Send if true")]
        public bool SerialNMEA_PLAA
        {
            get
            {
                return ((_nmeaOutputFormats & 4) != 0);
            }
            set
            {
                if (value == true)
                {
                    _nmeaOutputFormats |= 4;
                }
                else
                {
                    _nmeaOutputFormats &= ~4;
                }
            }
        }

        [Category("Serial")]
        [DefaultValue(true)]
        [Description("Output NMEA GPS message every 1 seconds via Bluetooth and serial port. GPS message contains location information of this device. Send if true")]
        public bool SerialNMEA_GPS
        {
            get
            {
                return ((_nmeaOutputFormats & 8) != 0);
            }
            set
            {
                if (value == true)
                {
                    _nmeaOutputFormats |= 8;
                }
                else
                {
                    _nmeaOutputFormats &= ~8;
                }
            }
        }

        [Category("Serial")]
        [DefaultValue(true)]
        [Description("Output NMEA FBFAN message via Bluetooth and serial port. FBFAN message contains received FANET packets. Send if true")]
        public bool SerialNMEA_FBFAN
        {
            get
            {
                return ((_nmeaOutputFormats & 16) != 0);
            }
            set
            {
                if (value == true)
                {
                    _nmeaOutputFormats |= 16;
                }
                else
                {
                    _nmeaOutputFormats &= ~16;
                }
            }
        }

        #endregion

        [Category("Serial")]
        [DefaultValue(200)]
        [Description("Timeout between two air pressure value messages. [50-2500] ms")]
        public int SerialPressureTimeOut
        {
            get
            {
                // Reports the stored tens of milliseconds as milliseconds.
                return _serialPressureTimeOut * 10;
            }
            set
            {
                // Integer division drops the last digit, and the result is then clamped to 5–250,
                // which is 50–2500 ms: 1234 is stored as 123 and reads back as 1230, and 30
                // becomes 3, is raised to 5, and reads back as 50.
                _serialPressureTimeOut = value / 10;
                if (_serialPressureTimeOut > 250)
                {
                    _serialPressureTimeOut = 250;
                }
                if (_serialPressureTimeOut < 5)
                {
                    _serialPressureTimeOut = 5;
                }
            }
        }

        [Category("Activity")]
        [DefaultValue(7)]
        [Description("Type of target activity, [1,7]. 1 - air activity, 7 - ground activity")]
        public int TargetType
        {
            get
            {
                return _fanet_target_type;
            }
            set
            {
                // Values 1–255 are kept as given, values above 255 become 7, and values below 1
                // become 1.
                _fanet_target_type = value;
                if (value > 255)
                {
                    _fanet_target_type = 7;
                }
                if (value < 1)
                {
                    _fanet_target_type = 1;
                }
            }
        }

        [Category("Systems")]
        [DefaultValue(8)]
        [Description("Current time zone - UTC offset, [-12,12]")]
        public int TimeOffset
        {
            get
            {
                return _time_offset;
            }
            set
            {
                // Clamped to -12..12 here, but decodeSettings writes the field directly and skips
                // this check.
                _time_offset = value;
                if (value > 12)
                {
                    _time_offset = 12;
                }
                if (value < -12)
                {
                    _time_offset = -12;
                }
            }
        }

        /// <summary>
        /// Name and the fields for pressure timeout, flags, target type and time offset are set
        /// directly. Every other value goes through its setter and is therefore clamped.
        /// </summary>
        public DevProperty()
        {
            _name = "Sylevan.eu";
            Type1 = "Walking";
            Type2 = "Paraglider";
            TxPower = 22;
            Type1TrackTimeout = 5;
            Type2TrackTimeout = 60;
            NameTimeout = 5;
            HwInfoTimeout = 30;
            Type1SpeedLimit = 10;
            Type1SpeedAvgTime = 8;
            // 20 units of 10 ms, so SerialPressureTimeOut reports 200.
            _serialPressureTimeOut = 20;
            // 25 is 1 + 8 + 16, which turns on POV, GPS and FBFAN and leaves PRS and PLAA off.
            _nmeaOutputFormats = 25;
            _fanet_target_type = 1;
            _time_offset = 1;
        }

        /// <summary>
        /// Builds one text line of hex pairs, one per setting byte, in the order decodeSettings
        /// reads them after its three product and version bytes, and ends it with CRLF.
        /// </summary>
        public string encodeSettings()
        {
            // The six zero digits fill the place of the three product and version bytes that
            // decodeSettings expects at the start of the byte layout.
            string str = "sett=000000";
            str += _name.ToHex();
            // Padding counts characters of _name, so a 10-character name gets 16 "00" pairs up to
            // the 26-position name field.
            for (int i = 0; i < 26 - _name.Length; i++)
            {
                str += "00";
            }
            // Every numeric setting is written as exactly two uppercase hex digits, which assumes
            // the setter ranges keep it within 0–255.
            str += TxPower.ToString("X2");
            str += Type1TrackTimeout.ToString("X2");
            str += Type2TrackTimeout.ToString("X2");
            str += NameTimeout.ToString("X2");
            str += HwInfoTimeout.ToString("X2");

            // Type2 names map to codes 1–7 in the same order that decodeSettings uses to map them
            // back; an unlisted name, such as "Other", becomes 00.
            switch (Type2)
            {
                case "Paraglider":
                    str += "01";
                    break;
                case "Hangglider":
                    str += "02";
                    break;
                case "Balloon":
                    str += "03";
                    break;
                case "Glider":
                    str += "04";
                    break;
                case "Powered Aircraft":
                    str += "05";
                    break;
                case "Helicopter":
                    str += "06";
                    break;
                case "UAV":
                    str += "07";
                    break;
                default:
                    str += "00";
                    break;
            }

            switch (Type1)
            {
                case "Walking":
                    str += "01";
                    break;
                case "Vehicle":
                    str += "02";
                    break;
                case "Bike":
                    str += "03";
                    break;
                case "Boot":
                    str += "04";
                    break;
                default:
                    str += "00";
                    break;
            }

            str += Type1SpeedLimit.ToString("X2");
            str += Type1SpeedAvgTime.ToString("X2");
            // The whole NMEA bit mask goes out as one byte.
            str += _nmeaOutputFormats.ToString("X2");
            // Sends the raw tens-of-milliseconds count, for example 14 hex for 200 ms, not the
            // millisecond value that the property shows.
            str += _serialPressureTimeOut.ToString("X2");
            str += _fanet_target_type.ToString("X2");
            // Casting to byte gives the two's-complement form, so an offset of -5 is written as
            // FB; decodeSettings restores it with an sbyte cast.
            str += ((byte)_time_offset).ToString("X2");
            str += "\r\n";
            return str;

        }

        /// <summary>
        /// Returns false instead of throwing when the JSON, the hex text or the byte count is
        /// unusable; fields already assigned before a failure keep their new values.
        /// </summary>
        public bool decodeSettings(string data)
        {
            try
            {
                // Expects a JSON object with a string property "sett" holding the hex digits; a
                // null result, such as from the literal null, is rejected.
                FbSettings FileData = JsonConvert.DeserializeObject<FbSettings>(data);
                if (FileData == null)
                {
                    return false;
                }

                // Odd-length or non-hex text makes the hex conversion throw, and the outer catch
                // turns that into false.
                byte[] dat = FileData.getByte();

                if (dat == null)
                {
                    return false;
                }

                // A full layout is 42 bytes (3 header, 26 name, 13 settings); arrays of 30–41
                // bytes pass this check but fail on indexing, which the inner catch reports as
                // false.
                if (dat.Length < 30)
                {
                    return false;
                }

                int i = 0;
                try
                {
                    _product = dat[i++];
                    // Byte 1 packs the version: the high nibble is major and the low nibble is
                    // minor, so 0x23 gives 2 and 3.
                    _major = (dat[i] >> 4) & 0xF;
                    _minor = (dat[i] >> 0) & 0xF;
                    i++;
                    _micro = dat[i++];

                    // Reads the fixed 26-byte name as UTF-8, removes the zero padding, and passes
                    // it through the Name setter, which cuts it to 25 characters.
                    Name = Encoding.UTF8.GetString(dat, i, 26).Trim().Trim('\0');
                    i += 26;
                    // These five values go through their setters, so out-of-range bytes are
                    // clamped; a TxPower byte of 0 becomes 1.
                    TxPower = dat[i++];
                    Type1TrackTimeout = dat[i++];
                    Type2TrackTimeout = dat[i++];
                    NameTimeout = dat[i++];
                    HwInfoTimeout = dat[i++];

                    // Codes outside 1–7 decode to "Other", which encodeSettings sends back as 00.
                    switch (dat[i++])
                    {
                        case 1:
                            Type2 = "Paraglider";
                            break;
                        case 2:
                            Type2 = "Hangglider";
                            break;
                        case 3:
                            Type2 = "Balloon";
                            break;
                        case 4:
                            Type2 = "Glider";
                            break;
                        case 5:
                            Type2 = "Powered Aircraft";
                            break;
                        case 6:
                            Type2 = "Helicopter";
                            break;
                        case 7:
                            Type2 = "UAV";
                            break;
                        default:
                            Type2 = "Other";
                            break;
                    }

                    switch (dat[i++])
                    {
                        case 1:
                            Type1 = "Walking";
                            break;
                        case 2:
                            Type1 = "Vehicle";
                            break;
                        case 3:
                            Type1 = "Bike";
                            break;
                        case 4:
                            Type1 = "Boot";
                            break;
                        default:
                            Type1 = "Other";
                            break;
                    }

                    Type1SpeedLimit = dat[i++];
                    Type1SpeedAvgTime = dat[i++];
                    // The mask, the pressure timeout and the target type are copied straight into
                    // their fields with no clamping, so any byte value is kept.
                    _nmeaOutputFormats = dat[i++];
                    _serialPressureTimeOut = dat[i++];
                    _fanet_target_type = dat[i++];
                    // The sbyte cast turns bytes above 127 into negative offsets: 0xFB becomes -5.
                    _time_offset = (sbyte)dat[i++];
                }
                catch (Exception)
                {
                    // Reached when the byte array is shorter than the 42 bytes being read.
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
    }

    /// <summary>
    /// Gives the property grid a fixed drop-down of Type1 names that matches the names
    /// encodeSettings and decodeSettings use.
    /// </summary>
    public class Type1StringConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            //true означает показать выпадающий список
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            //true будет означать то, что нельзя ввести своё значение. Только из списка
            return true;
        }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            //заполняем список возможных значений
            return new StandardValuesCollection(new List<string>()
            {
                "Other",
                "Walking",
                "Vehicle",
                "Bike",
                "Boot"
            });
        }
    }

    /// <summary>
    /// Same drop-down behaviour as Type1StringConverter, with the seven Type2 names plus "Other".
    /// </summary>
    public class Type2StringConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            //true означает показать выпадающий список
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            //true будет означать то, что нельзя ввести своё значение. Только из списка
            return true;
        }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            //заполняем список возможных значений
            return new StandardValuesCollection(new List<string>()
            {
                "Other",
                "Paraglider",
                "Hangglider",
                "Balloon",
                "Glider",
                "Powered Aircraft",
                "Helicopter",
                "UAV",
            });
        }
    }

    /// <summary>
    /// Shape of the JSON that decodeSettings deserializes: one "sett" string of hex digits.
    /// </summary>
    internal class FbSettings
    {
        public string sett { get; set; }

        public byte[] getByte()
        {
            return StringToByteArray(sett);
        }

        /// <summary>
        /// Returns null for null or empty input, which decodeSettings treats as failure.
        /// </summary>
        static byte[] StringToByteArray(string hex)
        {
            if (String.IsNullOrEmpty(hex)) return null;

            // Walks the even indexes and converts each two-character pair from base 16, so "0A1F"
            // gives bytes 10 and 31; an odd length makes the last Substring throw.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
    }
}
