/*
 * Checks the machine-wide registry for an Outlook add-in key and, if it exists, warns the user and
 * lets an exception end the process.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;

namespace IxraFen
{
    class IxraFen
    {
        public bool RegistryLookup()
        {
            try
            {
                if (Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\SeldaNix Outlook Addin") != null) { throw new System.Exception(); }
                else return false;
            }
            catch
            {
                // Any failure of the lookup, not only the deliberate throw, reaches this message.
                System.Windows.Forms.MessageBox.Show("You already have a PerMachine MSI version of this product installed. This installation will fail.");
                throw new System.Exception();
            }
        }

        public static void Main(string[] args)
        {
            IxraFen session = new IxraFen();
            // The false result is ignored; only the escaping exception signals failure.
            session.RegistryLookup();
        }
    }
}
