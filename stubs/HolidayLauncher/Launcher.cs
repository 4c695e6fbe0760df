// Stand-in for the port's launcher (HolidayLauncher.exe), which is built outside this project:
// it only shows that it started and from which folder.
using System;
using System.IO;
using System.Windows.Forms;

static class Launcher
{
    [STAThread]
    static void Main()
    {
        Form form = new Form();
        form.Text = "HolidayLauncher (stand-in)";
        Label label = new Label();
        label.Dock = DockStyle.Fill;
        label.Text = "HolidayLauncher stand-in started from\n" + Path.GetDirectoryName(Application.ExecutablePath);
        form.Controls.Add(label);
        Application.Run(form);
    }
}
