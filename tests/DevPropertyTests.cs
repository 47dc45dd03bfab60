/*
 * xUnit tests for DevProperty, the settings object shown in a PropertyGrid. One test reads it
 * through TypeDescriptor the way the grid does: the list converters, the read-only firmware
 * fields, and how typed values are clamped. Other tests encode the "sett=" line, decode the JSON
 * reply that carries the same hex in its "sett" field, and check that unreadable replies are
 * refused.
 */
using System.ComponentModel;
using System.Linq;
using Xunit;

namespace FlyBeeperService.Tests
{
    public class DevPropertyTests
    {
        /// <summary>
        /// A reply as decodeSettings expects it: a JSON object whose "sett" string holds the hex
        /// settings. DecodeReadsTheReply asserts the values it carries.
        /// </summary>
        private const string Reply = "{\"sett\":\"F1120350696C6F7420416E6E61000000000000000000000000000000000E0A030A1402030F051F0A0702\"}";

        [Fact]
        public void GridShowsListsReadOnlyFirmwareAndClampsWhatIsTyped()
        {
            DevProperty dev = new DevProperty();
            // Values are set through the property descriptors rather than the properties directly,
            // so the grid's converters and setters run as they would on screen.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(dev);

            TypeConverter type1 = props["Type1"].Converter;
            Assert.IsType<Type1StringConverter>(type1);
            Assert.True(type1.GetStandardValuesSupported(null));
            Assert.True(type1.GetStandardValuesExclusive(null));
            Assert.Contains("Walking", type1.GetStandardValues(null).Cast<string>());
            TypeConverter type2 = props["Type2"].Converter;
            Assert.IsType<Type2StringConverter>(type2);
            Assert.True(type2.GetStandardValuesExclusive(null));
            Assert.Contains("Powered Aircraft", type2.GetStandardValues(null).Cast<string>());

            Assert.True(props["FirmwareProductName"].IsReadOnly);
            Assert.True(props["FirmwareVersion"].IsReadOnly);
            Assert.Equal("not defined", props["FirmwareProductName"].GetValue(dev));

            // Out-of-range numbers are clamped, not refused: TxPower 30 becomes 22 and 0 becomes
            // 1, and TimeOffset -20 becomes -12.
            props["TxPower"].SetValue(dev, 30);
            Assert.Equal(22, dev.TxPower);
            props["TxPower"].SetValue(dev, 0);
            Assert.Equal(1, dev.TxPower);
            props["TimeOffset"].SetValue(dev, -20);
            Assert.Equal(-12, dev.TimeOffset);
            // The name loses its leading spaces and is cut to 23 characters.
            props["Name"].SetValue(dev, "  A name that is longer than twenty-five characters");
            Assert.Equal("A name that is longer t", dev.Name);

            // 128 comes back as 120 and 10 as 50, so the timeout is held between those bounds.
            props["SerialPressureTimeOut"].SetValue(dev, 128);
            Assert.Equal(120, dev.SerialPressureTimeOut);
            props["SerialPressureTimeOut"].SetValue(dev, 10);
            Assert.Equal(50, dev.SerialPressureTimeOut);

            // Only PRS and GPS are set here; the asserts check that each flag is stored on its own
            // and the other three keep their values.
            props["SerialNMEA_PRS"].SetValue(dev, true);
            props["SerialNMEA_GPS"].SetValue(dev, false);
            Assert.True(dev.SerialNMEA_POV);
            Assert.True(dev.SerialNMEA_PRS);
            Assert.False(dev.SerialNMEA_PLAA);
            Assert.False(dev.SerialNMEA_GPS);
            Assert.True(dev.SerialNMEA_FBFAN);
        }

        [Fact]
        public void EncodeWritesTheSettLine()
        {
            DevProperty dev = new DevProperty();
            // A fresh object encodes its defaults as "sett=", the upper-case hex, and CRLF.
            Assert.Equal("sett=00000053796C6576616E2E65750000000000000000000000000000000016053C051E01010A0819140101\r\n", dev.encodeSettings());

            dev.Name = "Pilot Anna";
            dev.TxPower = 14;
            dev.Type2 = "Hangglider";
            dev.Type1 = "Bike";
            dev.SerialPressureTimeOut = 100;
            dev.TargetType = 7;
            dev.TimeOffset = -3;
            string line = dev.encodeSettings();
            Assert.Equal("sett=00000050696C6F7420416E6E61000000000000000000000000000000000E053C051E02030A08190A07FD\r\n", line);

            DevProperty back = new DevProperty();
            // The five-character "sett=" prefix and the CRLF are removed and the hex is wrapped in
            // the JSON reply form, because decodeSettings reads replies, not the line it writes.
            Assert.True(back.decodeSettings("{\"sett\":\"" + line.Substring(5).TrimEnd() + "\"}"));
            Assert.Equal("Pilot Anna", back.Name);
            Assert.Equal(-3, back.TimeOffset);
            // Re-encoding the decoded object must give back exactly the same line.
            Assert.Equal(line, back.encodeSettings());
        }

        [Fact]
        public void DecodeReadsTheReply()
        {
            DevProperty dev = new DevProperty();
            Assert.True(dev.decodeSettings(Reply));

            Assert.Equal("FlyBeeper F1", dev.FirmwareProductName);
            Assert.Equal("v1.2.3", dev.FirmwareVersion);
            Assert.Equal("Pilot Anna", dev.Name);
            Assert.Equal(14, dev.TxPower);
            Assert.Equal(10, dev.Type1TrackTimeout);
            Assert.Equal(3, dev.Type2TrackTimeout);
            Assert.Equal("Hangglider", dev.Type2);
            Assert.Equal("Bike", dev.Type1);
            Assert.Equal(15, dev.Type1SpeedLimit);
            Assert.True(dev.SerialNMEA_PRS);
            Assert.Equal(100, dev.SerialPressureTimeOut);
            Assert.Equal(7, dev.TargetType);
            Assert.Equal(2, dev.TimeOffset);

            // Type codes outside both lists read back as "Other", and the changed last byte gives
            // an offset of -12.
            Assert.True(dev.decodeSettings(Reply.Replace("0E0A030A1402030F051F0A0702", "0EAFB474E91991B929EA5346B1")));
            Assert.Equal("Other", dev.Type2);
            Assert.Equal("Other", dev.Type1);
            Assert.Equal(-12, dev.TimeOffset);
        }

        [Theory]
        [InlineData("")]
        [InlineData("null")]
        [InlineData("not json")]
        [InlineData("{\"sett\":\"\"}")]
        [InlineData("{\"sett\":\"F11203\"}")]
        [InlineData("{\"sett\":\"F1120350696C6F7420416E6E61000000000000000000000000000000000E0A030A1402030F051F0A07ZZ\"}")]
        public void DecodeRefusesWhatItCannotRead(string reply)
        {
            DevProperty dev = new DevProperty();
            Assert.False(dev.decodeSettings(reply));
            // After each refused reply the name still holds its default, so a failed decode leaves
            // the settings unchanged.
            Assert.Equal("Sylevan.eu", dev.Name);
        }
    }
}
