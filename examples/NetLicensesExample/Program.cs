using System;
using NetLicenses;

// Loads the licences, tries the key given on the command line and prints the answer.
static class Program
{
    static int Main(string[] args)
    {
        Licenses licenses = Licenses.GetInstance();
        Console.WriteLine("load: " + licenses.load());
        if (args.Length > 0)
        {
            ReturnCode code = licenses.addKey(args[0], "User");
            Console.WriteLine("addKey " + args[0] + ": " + code + " (" + Licenses.returnCodeToString(code) + ")");
        }
        Console.WriteLine("licensed packages: '" + licenses.getFormattedLicenseString() + "'");
        return 0;
    }
}
