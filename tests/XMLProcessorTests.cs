/*
 * Checks that XMLProcessor turns a calibration XML export into a CSV report. Each test writes an
 * export into its own temporary folder, then runs checkInput, read and write through Convert and
 * compares the CSV lines with expected text. The exports share one device header and two channels,
 * and differ in calibration type, meter and calbus section, and thread culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EX1000CalibrationConverter;
using Xunit;

public class XMLProcessorTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder, created in the
    /// constructor and deleted with its contents in Dispose.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public XMLProcessorTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { Directory.Delete(dir, true); }

    // One channel of five ranges in the CSV header's order; each range holds pos gain, neg gain, offset.
    private static string Channel(int number, params double[][] ranges)
    {
        var xml = new StringBuilder(String.Format("<channel number=\"{0}\">", number));
        // Values are formatted with the invariant culture below, so 0.1 stays "0.1" even after a
        // test switches to a comma-decimal culture.
        double[] volts = { 10, 1, 0.1, 0.01, 0.067 };
        for (int i = 0; i < 5; ++i)
            xml.AppendFormat(CultureInfo.InvariantCulture, "<range value=\"{0}\"><freq value=\"1000\"/><otd value=\"off\"/><pos_gain>{1}</pos_gain>"
                + "<neg_gain>{2}</neg_gain><offset>{3}</offset></range>", volts[i], ranges[i][0], ranges[i][1], ranges[i][2]);
        return xml.Append("</channel>").ToString();
    }

    // Runs the steps as Converter.process() does and returns the CSV's lines.
    private string[] Convert(string type, string calBus)
    {
        string input = Path.Combine(dir, "export.xml");
        string output = Path.Combine(dir, "out.csv");
        // Channel 0 mixes default and non-default values in its ranges; channel 1 differs from the
        // defaults only in its first range.
        File.WriteAllText(input, "<?xml version=\"1.0\"?>\n<calibration model=\"DEV-8\" serial=\"S42\" version=\"3.1\">\n"
            + "<info type=\"" + type + "\"/>\n" + calBus
            + Channel(0, new[] { 1.5, 1.0, 0.25 }, new[] { 1.1, 0.9, 0.0 }, new[] { 1.0, 1.0, 0.0 }, new[] { 2.0, 3.0, 4.0 }, new[] { 1.2, 1.3, 0.5 })
            + Channel(1, new[] { 0.5, 1.0, -0.5 }, new[] { 1.0, 1.0, 0.0 }, new[] { 1.0, 1.0, 0.0 }, new[] { 1.0, 1.0, 0.0 }, new[] { 1.0, 1.0, 0.0 })
            + "</calibration>");

        XMLProcessor processor = new XMLProcessor(input, output);
        processor.checkInput();
        processor.read();
        processor.write();
        Assert.Equal(output, processor.getOutputFileName());
        return File.ReadAllLines(output);
    }

    /// <summary>
    /// Each gain equal to 1 and each offset equal to 0 is expected as N/A, other values in shortest
    /// form (2.0 prints as 2), and every data row ends with a trailing comma.
    /// </summary>
    private static readonly string[] ChannelLines =
    {
        "Channel Calibration Constants",
        ",10V Range,,,1V Range,,,0.1V Range,,,0.01V Range,,,0.067V Range",
        "Channel,Pos Gain, Neg Gain, Offset,Pos Gain, Neg Gain, Offset,Pos Gain, Neg Gain, Offset,Pos Gain, Neg Gain, Offset,Pos Gain, Neg Gain, Offset,",
        "0,1.5,N/A,0.25,1.1,0.9,N/A,N/A,N/A,N/A,2,3,4,1.2,1.3,0.5,",
        "1,0.5,N/A,-0.5,N/A,N/A,N/A,N/A,N/A,N/A,N/A,N/A,N/A,N/A,N/A,N/A,",
    };

    [Fact]
    public void ExternalCalibrationWritesDeviceMeterCalBusAndChannels()
    {
        string calBus = "<dmm_device_info manufacturer=\"MeterCo\" model=\"DM-1\" serial=\"M7\" version=\"9\"/>\n"
            + "<dmm_cal_info date=\"2026-01-05\" due=\"2027-01-05\"/>\n<calbus><calbus_gnd_100>0.0001</calbus_gnd_100>";
        string[] volts = { "p_0_0095v", "n_0_0095v", "p_0_065v", "n_0_065v", "p_0_095v", "n_0_095v", "p_0_95v", "n_0_95v", "p_9_5v", "n_9_5v", "p_4_086v", "p_4_vref" };
        // Each calbus entry gets a distinct value, its index plus 0.5 (0.5 up to 11.5), so the
        // expected lines check both order and pairing.
        for (int i = 0; i < volts.Length; ++i) calBus += String.Format("<{0}>{1}</{0}>", volts[i], i + 0.5);
        calBus += "</calbus>\n";

        // The meter model is expected as manufacturer and model joined with no separator, and each
        // calbus tag as a label without its p_ or n_ prefix and with dots for underscores:
        // p_0_0095v reads 0.0095v, p_4_vref reads 4v.
        string[] expected =
        {
            "Model:, DEV-8", "Serial#:, S42", "Firmware:, 3.1", "Calibration Type:, external", "",
            "Dmm Model:, MeterCoDM-1", "Dmm Cal Date:, 2026-01-05", "Dmm Cal Due Date:, 2027-01-05", "Dmm Serial:, M7", "",
            "Calbus Ground:, 0.0001", "0.0095v,0.5", "0.0095v,1.5", "0.065v,2.5", "0.065v,3.5", "0.095v,4.5", "0.095v,5.5",
            "0.95v,6.5", "0.95v,7.5", "9.5v,8.5", "9.5v,9.5", "4.086v,10.5", "4v,11.5", "",
        };
        Assert.Equal(expected.Concat(ChannelLines), Convert("external", calBus));
    }

    [Fact]
    public void SelfCalibrationHasNoMeterOrCalBusLines()
    {
        // With type self and no calbus, only four device lines and a blank line come before the
        // channel table.
        string[] expected = { "Model:, DEV-8", "Serial#:, S42", "Firmware:, 3.1", "Calibration Type:, self", "" };
        Assert.Equal(expected.Concat(ChannelLines), Convert("self", ""));
    }

    [Fact]
    public void CommaDecimalCultureReadsAndWritesDotDecimals()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // de-DE writes decimals with a comma, yet dot decimals are expected; Skip(5) drops the
        // device header so only the channel table is compared.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try { Assert.Equal(ChannelLines, Convert("self", "").Skip(5)); }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void CheckInputRefusesAnEmptyOrMissingPath()
    {
        // An empty path and a missing file each raise a plain Exception, told apart only by
        // message.
        Assert.Equal("Please choose a file", Assert.Throws<Exception>(() => new XMLProcessor("", "out.csv").checkInput()).Message);
        Assert.Equal("The specified file does not exist",
            Assert.Throws<Exception>(() => new XMLProcessor(Path.Combine(dir, "none.xml"), "out.csv").checkInput()).Message);
    }
}
