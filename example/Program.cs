using System;
using System.IO;
using System.Windows.Forms;

namespace FlyBeeperService.Example
{
    // Plays the part of the service program: the device's reply comes from a file
    // named on the command line instead of the serial line.
    static class Program
    {
        /// <summary>
        /// Windows Forms, including the PropertyGrid, expects the UI thread to be single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            DevProperty dev = new DevProperty();
            // args[0] must be given; with no argument this line throws.
            if (!dev.decodeSettings(File.ReadAllText(args[0])))
            {
                Console.WriteLine("Could not read the settings in " + args[0] + ", showing the defaults");
            }

            Form form = new Form();
            form.Text = dev.FirmwareProductName + " " + dev.FirmwareVersion;
            form.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = dev });
            Application.Run(form);

            // Runs after the form closes, so edits made in the grid are written out.
            Console.Write(dev.encodeSettings());
        }
    }
}
