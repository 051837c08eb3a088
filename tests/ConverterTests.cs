using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EX1000CalibrationConverter;
using Xunit;

public class ConverterTests
{
    // Needs a display (run under Xvfb); the logo is read from the working directory.
    [Fact]
    public void WindowBuildsWithLogoInputAndButtons()
    {
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        using (Converter form = new Converter())
        {
            Assert.NotNull(form.Icon);
            Assert.NotNull(form.Controls.OfType<PictureBox>().Single().Image);
            Assert.Single(form.Controls.OfType<TextBox>());
            Assert.Equal(new[] { "Browser", "Process" }, form.Controls.OfType<Button>().Select(b => b.Text));
        }
    }
}
