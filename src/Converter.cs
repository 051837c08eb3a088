/*
 * Shows one window where the user picks an XML input file and a CSV output path, then passes both
 * to XMLProcessor, which checks, parses and converts the file. The constructor builds the controls
 * in a fixed order. The shared font must exist before the input row and the Process button are
 * built, and the logo sets the form height. inputBox is the only state shared between the Browse
 * handler and process. Success or any exception message is shown in a message box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EX1000CalibrationConverter
{
	public class Converter : System.Windows.Forms.Form
	{
	    /// <summary>
	    /// Shared by the label and both buttons, so it must be assigned before putInputDirectory
	    /// and putProcessButton run.
	    /// </summary>
	    private System.Drawing.Font font;
	    /// <summary>
	    /// Holds the chosen input path that process reads. It is disabled, so its text only comes
	    /// from the file dialog and is empty until the user browses.
	    /// </summary>
	    private System.Windows.Forms.TextBox inputBox;
	    private System.ComponentModel.IContainer components = null;
	  
		public Converter()
		{
			InitializeComponent();
		  
		    font = new Font("Calibri", 12.0f);	  
		    Width = 650;
		  
		    // Replaces the form height with one taken from the bitmap. The bitmap is loaded from a
		    // path relative to the working directory, so if the file is not there the constructor
		    // throws and no window opens.
		    putLogo();		  
		    putInputDirectory();
		    putProcessButton();
		}
		
		private void putLogo()
		{
		    Bitmap logo = new Bitmap("./RALSANOLogo.bmp");
		    int width = logo.Size.Width;
		    int height = logo.Size.Height;
		    
		    PictureBox picture = new PictureBox();
		    picture.SizeMode = PictureBoxSizeMode.StretchImage;
		    picture.ClientSize = new Size(width, height);
		    picture.Image = logo;
		  
		    Controls.Add(picture);
		    // For example, a 100-pixel-high logo makes the form 150 pixels high.
		    Height = height + 50;
		}
		
		private void putInputDirectory()
		{
		    Label inputLabel = new Label();
		    inputLabel.Width = 75;
		    inputLabel.Font = font;
		    inputLabel.Left = 100;
		    inputLabel.Top = 20;
		    inputLabel.Text = "Input";
		  
		    inputBox = new TextBox();
		    inputBox.Width = 200;
		    inputBox.Font = font;
		    inputBox.Left = 175;
		    inputBox.Top = 20;
		    inputBox.Enabled = false;
		  
		    
		    Button inputButton = new Button();
		    inputButton.Text = "Browser";
		    inputButton.Height = 30;
		    inputButton.Width = 100;
		    inputButton.Font = font;
		    inputButton.Left = 400;
		    inputButton.Top = 20;
		    inputButton.Click += new EventHandler(inputButtonClick);
		  
		    Controls.Add(inputLabel);
		    Controls.Add(inputBox);
		    Controls.Add(inputButton);
		  
		}
		
		private void putProcessButton()
		{
		    Button processButton = new Button();
		    processButton.Text = "Process";
		    processButton.Font = font;
		    processButton.Left = 525;
		    processButton.Top = 20;
		    processButton.Width = 100;
		    processButton.Height = 30;
		    processButton.Click += new EventHandler(processButtonClick);
		  
		    Controls.Add(processButton);
		}
		
		private void inputButtonClick(Object button, EventArgs e)
		{
		  OpenFileDialog dialog = new OpenFileDialog();
		  dialog.Filter = "XML File (*.xml)| *.xml";
		  if (dialog.ShowDialog() == DialogResult.OK)
		  {
		    inputBox.ForeColor = Color.Black;
		    inputBox.Text = dialog.FileName;
		  }
		}
		
		private void processButtonClick(Object button, EventArgs e)
		{
		  SaveFileDialog dialog = new SaveFileDialog();
		  dialog.Filter = "CSV Files (*.csv)|*.csv";
		  dialog.FileName = "calibration";
		  // A cancelled dialog does nothing; only OK starts the conversion.
		  if (dialog.ShowDialog() == DialogResult.OK) process(dialog.FileName);		
		}
		
		private void process(string outputFileName)
		{
		    // The steps run in order because write uses the table and list that read fills. Any
		    // exception from checking, parsing or writing ends up in the error box, and nothing is
		    // rethrown.
		    XMLProcessor processor = new XMLProcessor(inputBox.Text, outputFileName);
      
		    try
		    {		 
		        processor.checkInput();
		        processor.read();
		        processor.write();
		        MessageBox.Show(String.Format("The calibraiton file has been saved in \"{0}\"", processor.getOutputFileName()), "Confirmation", 
	                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	        }
		    catch (Exception ex)
		    {
		        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		    }
		
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The client height of 1 set here is replaced by putLogo; the icon comes from the form's
		/// resources.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Converter));
			SuspendLayout();
			// 
			// Converter
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(357, 1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Converter";
			this.Text = "EX1000 Calibration Converter";
			ResumeLayout(false);
		}
	}
}
