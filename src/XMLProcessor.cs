/*
 * Converts a calibration XML file into a CSV report. read walks one forward-only XmlTextReader in
 * up to three sequential passes, and each pass resumes where the previous one returned.
 * readDeviceInfo copies attributes into table, readCalBus copies element texts into table, and
 * readChannel builds channel records into list. write then emits header lines from table, an
 * optional meter and bus section, and a grid of channel constants. Callers must run checkInput,
 * read and write in that order on one instance.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

namespace EX1000CalibrationConverter
{
    class XMLProcessor
    {
        /// <summary>
        /// One record is added per offset element. It carries the most recent channel, range, freq,
        /// otd and gain values seen before that offset.
        /// </summary>
        private struct channelStruct
        {
            public string channel;
            public double range;
            public double freq;
            public string otd;
            public double pos_gain;
            public double neg_gain;
            public double offset;
        }
      
        private string inputFileName;
        private string outputFileName;
        private XmlTextReader reader;
        
        /// <summary>
        /// Keyed by attribute local name or element name; a later duplicate key overwrites the
        /// earlier value. A key that is never read gives null, which String.Format in write prints
        /// as an empty cell.
        /// </summary>
        private Hashtable table;
        /// <summary>
        /// Set when a type attribute equals "self". read then skips readCalBus, and write omits the
        /// meter and bus section; read resets it at the start.
        /// </summary>
        private bool isSkipped;
        
        private ArrayList list;
        
        public XMLProcessor(string inputFileName, string outputFileName)
        {
            this.inputFileName = inputFileName;
            this.outputFileName = outputFileName;
            this.table = new Hashtable();
            this.list = new ArrayList();
        }
        
        public void checkInput()
        {
            // The empty check comes first, so a blank selection gets its own message before
            // File.Exists is asked.
            if (inputFileName.Length == 0) throw new Exception("Please choose a file");
            
            if (!File.Exists(inputFileName)) throw new Exception("The specified file does not exist");
        }
        
        public void read()
        {
            isSkipped = false;
            reader = new XmlTextReader(inputFileName);
            try
            {
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched.
                reader.XmlResolver = null;
          
                readDeviceInfo(reader);
                if (!isSkipped) readCalBus(reader);

                readChannel(reader);
            }
            finally
            {
                // Closes the file even when parsing throws; the exception still reaches the
                // caller.
                reader.Close();
            }
        }
        
        
        /// <summary>
        /// Reads to the end of the document. The locals keep their last values across records, so a
        /// channel element followed by several gain/offset groups yields one record per group, all
        /// with that channel.
        /// </summary>
        private void readChannel(XmlTextReader reader)
        {
            string channel = "";
            double range = 0.0;
            double freq = 0.0;
            string otd = "";
            double pos_gain = 0.0;
            double neg_gain = 0.0;
            double offset = 0.0;
          
            while (reader.Read())
            {
                // End elements are skipped because a closing tag has the same Name as its opening
                // tag, and matching it would call GetAttribute(0) on a node that has no
                // attributes.
                if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.Whitespace) continue;
                
                if (reader.Name == "channel")
                {
                  // Takes the first attribute whatever its name.
                  channel = reader.GetAttribute(0);
                  continue;
                }
                
                if (reader.Name == "range")
                {
                  // Invariant culture makes "0.5" parse as 0.5 even under a locale that uses a
                  // comma for decimals.
                  range = Convert.ToDouble(reader.GetAttribute(0), CultureInfo.InvariantCulture);
                  continue;
                }
                
                if (reader.Name == "freq")
                {
                  freq = Convert.ToDouble(reader.GetAttribute(0), CultureInfo.InvariantCulture);
                  continue;
                }
                    
                if (reader.Name == "otd")
                {
                  otd = reader.GetAttribute(0);
                  continue;
                }
                 
                if (reader.Name == "pos_gain")
                {
                  reader.Read();
                  pos_gain = Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                  continue;
                }
                
                if (reader.Name == "neg_gain")
                {
                  reader.Read();
                  neg_gain = Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                  continue;
                }
                  
                if (reader.Name == "offset")
                {
                  reader.Read();
                  offset = Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                  
                  // Every field is assigned before the struct is added, which C# requires for a
                  // local struct used without a constructor.
                  channelStruct tmp;
                  tmp.channel = channel;
                  tmp.range = range;
                  tmp.freq = freq;
                  tmp.otd = otd;
                  tmp.pos_gain = pos_gain;
                  tmp.neg_gain = neg_gain;
                  tmp.offset = offset;
                  
                  list.Add(tmp);
                 
                  continue;
                } 
            } //while (reader.Read())
        }
        
        /// <summary>
        /// Remembers the last element name and stores the next text node under it. It returns right
        /// after the p_4_vref text, and if that element never appears it consumes the rest of the
        /// document, leaving readChannel nothing to read.
        /// </summary>
        private void readCalBus(XmlTextReader reader)
        {
            string name = "";
            
            while (reader.Read())
            {            
                if (reader.NodeType == XmlNodeType.Element) name = reader.Name;
                
                if (reader.NodeType == XmlNodeType.Text)
                {
                  table[name] = reader.Value;
                  
                  if (name == "p_4_vref") return;
                }        
            }
        }
        
        private void readDeviceInfo(XmlTextReader reader)
        {
            while (reader.Read())
            {
                // Captured before the attribute loop, because moving onto an attribute changes
                // Name to the attribute's name.
                string element = reader.Name;
                
                int length = reader.AttributeCount;
                
                for (int i = 0; i < length; i++)
                {
                    // Moves onto attribute i so LocalName gives its name; GetAttribute(i) fetches
                    // the value by index.
                    reader.MoveToNextAttribute();
                    string value = reader.GetAttribute(i);
                    string key = reader.LocalName;
                    
                    if (element == "dmm_device_info")
                    {                        
                        // Renames the meter's attributes so they do not overwrite the device's own
                        // version, manufacturer, model and serial keys.
                        if (key == "version") key = "dmm version";
                        if (key == "manufacturer") key = "dmm manufacturer";
                        if (key == "model") key = "dmm model";
                        if (key == "serial") key = "dmm serial";
                    }
                    
                    table[key] = value;
                    
                    if (key == "type" && value == "self") isSkipped = true;
                }
                
                // Checked after the loop, so the attributes of dmm_cal_info, or of the node
                // carrying type="self", are stored before returning. If neither occurs, the whole
                // document is consumed.
                if (element == "dmm_cal_info" || isSkipped) return;
            }
        }
        
        public string getOutputFileName()
        {
            return outputFileName;
        }
        
        /// <summary>
        /// Drops the first two characters and turns underscores into dots. For example, "p_0_0095v"
        /// gives "0_0095v" and then "0.0095v"; "n_0_0095v" gives the same label.
        /// </summary>
        private string voltToString(string volt)
        {
            volt = volt.Remove(0, 2);
            volt = volt.Replace('_', '.');
            
            return volt;
        }
        
        private string gainToNA(double gain)
        {
            // Values within 1e-9 of 1 print as "N/A": 1.0000000005 gives "N/A", while 1.00001
            // gives "1.00001".
            if (gain <= 1.000000001 && gain >= 0.999999999) return "N/A";
            else return gain.ToString(CultureInfo.InvariantCulture);
        }
        
        private string offsetToNA(double offset)
        {
            // Values within 1e-9 of 0 print as "N/A".
            if (offset <= 0.000000001 && offset >= -0.000000001) return "N/A";
            else return offset.ToString(CultureInfo.InvariantCulture);
        }
        
        public void write()
        {
            // FileMode.Create replaces any existing file at this path.
            FileStream fileStream = new FileStream(outputFileName, FileMode.Create, FileAccess.Write);
            StreamWriter writer = new StreamWriter(fileStream);
                  
            writer.WriteLine(String.Format("Model:, {0}", table["model"]));
            writer.WriteLine(String.Format("Serial#:, {0}", table["serial"]));
            writer.WriteLine(String.Format("Firmware:, {0}", table["version"]));
            writer.WriteLine(String.Format("Calibration Type:, {0}", table["type"]));
            writer.WriteLine();
            
            if (!isSkipped)
            {
                // Manufacturer and model are joined with no separator.
                writer.WriteLine(String.Format("Dmm Model:, {0}{1}", table["dmm manufacturer"], table["dmm model"]));
                writer.WriteLine(String.Format("Dmm Cal Date:, {0}", table["date"]));
                writer.WriteLine(String.Format("Dmm Cal Due Date:, {0}", table["due"]));
                writer.WriteLine(String.Format("Dmm Serial:, {0}", table["dmm serial"]));                
                writer.WriteLine();
                
                writer.WriteLine(String.Format("Calbus Ground:, {0}", table["calbus_gnd_100"]));
                writer.WriteLine(String.Format("{0},{1}", voltToString("p_0_0095v"), table["p_0_0095v"]));
                writer.WriteLine(String.Format("{0},{1}", voltToString("n_0_0095v"), table["n_0_0095v"]));
                writer.WriteLine(String.Format("{0},{1}", voltToString("p_0_065v"), table["p_0_065v"]));
                writer.WriteLine(String.Format("{0},{1}", voltToString("n_0_065v"), table["n_0_065v"]));
                writer.WriteLine(String.Format("{0},{1}", voltToString("p_0_095v"), table["p_0_095v"]));
                writer.WriteLine(String.Format("{0},{1}", voltToString("n_0_095v"), table["n_0_095v"]));
                writer.WriteLine(String.Format("{0},{1}", voltToString("p_0_95v"), table["p_0_95v"]));              
                writer.WriteLine(String.Format("{0},{1}", voltToString("n_0_95v"), table["n_0_95v"]));
                writer.WriteLine(String.Format("{0},{1}", voltToString("p_9_5v"), table["p_9_5v"]));
                writer.WriteLine(String.Format("{0},{1}", voltToString("n_9_5v"), table["n_9_5v"]));
                writer.WriteLine(String.Format("{0},{1}", voltToString("p_4_086v"), table["p_4_086v"]));
                writer.WriteLine(String.Format("{0},{1}", "4v", table["p_4_vref"]));
                writer.WriteLine();
            }
            
            writer.WriteLine("Channel Calibration Constants");
            writer.WriteLine(",10V Range,,,1V Range,,,0.1V Range,,,0.01V Range,,,0.067V Range");
            
            writer.Write("Channel,");
            // Five column groups, matching the five ranges in the heading row above.
            for (int i = 0; i < 5; ++i) writer.Write("Pos Gain, Neg Gain, Offset,");
            writer.WriteLine();
            
            // The first row is labelled "0" before any record is seen. A new row starts whenever
            // the channel changes, so consecutive records of one channel share a row at three
            // cells each. For example, five channel-0 records followed by five channel-1 records
            // give two rows of 15 cells.
            string previousChannel = "0";
            writer.Write(previousChannel + ",");   
            
            foreach (channelStruct tmp in list)
            {
                if (tmp.channel != previousChannel)
                {
                  writer.WriteLine();
                  writer.Write(tmp.channel + ",");
                }
                
                writer.Write(String.Format("{0},{1},{2},", gainToNA(tmp.pos_gain), gainToNA(tmp.neg_gain), offsetToNA(tmp.offset)));
                
                previousChannel = tmp.channel;
            }
            
            // Closing only the FileStream does not empty the StreamWriter's buffer, so the writer
            // is flushed first.
            writer.Flush();
            
            fileStream.Close();
        }
    }
}
