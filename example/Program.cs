/*
 * Runs the dialog modally on an STA thread with the first argument as the scene path, or an empty
 * path when there is none. Only an OK result is read back, and the form is disposed either way.
 */
using System;
using System.Windows.Forms;

namespace c
{
    // Plays the exporter's part: opens the dialog for a scene and prints what it hands back.
    static class Program
    {
        [STAThread]
        static unsafe void Main(string[] args)
        {
            ExportOptionsForm form = new ExportOptionsForm();
            form.SetScenePath(args.Length > 0 ? args[0] : "");
            if (form.ShowDialog() == DialogResult.OK)
            {
                VString options = new VString();
                form.EnumOptions(&options);
                Console.WriteLine("scene: " + form.GetScenePath());
                Console.WriteLine("data format: " + form.GetDataFormat());
                Console.WriteLine("prefab tag mode: " + form.GetPrefabTagMode());
                Console.Write(VString.Get(&options));
                // The option text sits in unmanaged memory until Destroy frees it.
                VString.Destroy(&options);
            }
            form.Dispose();
        }
    }
}
