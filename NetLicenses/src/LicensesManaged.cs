/*
 * Wraps a native license object, reached through a pointer, in one shared instance, and keeps its
 * serialized form as a string value under HKLM. load reads that value, or falls back to an initial
 * source and stores the result at once. Pending registry values drive newPackagesMerge, and
 * needNewPackagesMerge reports whether any exist: listed keys are added and activated under
 * whichever machine id reproduces their code, listed package ids are deleted, then everything is
 * stored and the pending values are removed. acquirablePackages filters the native list and adds
 * three packages derived from the UpgradeCode value, and Dispose releases the native object.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace NetLicenses
{
    public partial class Licenses : IDisposable
    {
        /// <summary>
        /// Created on the first GetInstance call and returned to every later caller, so all of them
        /// share one native object.
        /// </summary>
        private static Licenses sm_me;
        /// <summary>
        /// Every native call passes this pointer; _dispose frees it and sets it to null, so a
        /// second release does nothing.
        /// </summary>
        private unsafe NativeLicenses* m_lManaged;
        /// <summary>
        /// Machine id used by addKey, activate and generateActivationCode; newPackagesMerge tries
        /// m_iMachineId2 only when this one does not reproduce a key's code.
        /// </summary>
        private ushort m_iMachineId;
        private ushort m_iMachineId2;
        private int m_iReserved;
 
        /// <summary>
        /// Opened under HKLM; it holds the stored LICENSES string, the UpgradeCode value and the
        /// two pending-merge values.
        /// </summary>
        private static string m_PATH_LICENSES = "SOFTWARE\\Zalrevel Medical\\SimMan 3G";
        private static string m_PATH_LICENSES_VIRTUAL = @"Software\Classes\VirtualStore\MACHINE\" + m_PATH_LICENSES;
        private static string m_KEY_LICENSES = "LICENSES";
        private static string m_KEY_UPGRADE_CODE = "UpgradeCode";
        private static string m_KEY_NEW_PACKAGES = "NEW_PACKAGES";
        private static string m_KEY_REMOVE_PACKAGES = "REMOVE_PACKAGES";
        private static string m_KEY_PACKAGE_NAME = "PACKAGE_NAME_";
        private static string m_KEY_RANDOM = "SYSRND";
        private static string m_KEY_INITIAL = "INITIAL";

        public static Licenses GetInstance()
        {
            if (sm_me == null)
            {
                sm_me = new Licenses();
            }
            return sm_me;
        }

        /// <summary>
        /// Any code without a case, such as a number in the enum's gaps, falls to the default and
        /// yields unknown error.
        /// </summary>
        public static string returnCodeToString(ReturnCode code)
        {
            string s;

            switch (code)
            {
            case ReturnCode.Ok:
                s = "success";
                break;
            case ReturnCode.KeyInUse:
                s = "key is already in use";
                break;
            case ReturnCode.Expiration:
                s = "key has expired";
                break;
            case ReturnCode.Host:
                s = "key is for another machine";
                break;
            case ReturnCode.Program:
                s = "key is for another program";
                break;
            case ReturnCode.Server:
                s = "key is for a license server";
                break;
            case ReturnCode.UnknownMacro:
                s = "upgrade program to a newer version";
                break;
            case ReturnCode.SignatureBad:
                s = "broken key";
                break;
            case ReturnCode.Unreachable:
                s = "activation server did not respond";
                break;
            case ReturnCode.Rejected:
                s = "activation server rejected the key";
                break;
            default:
                s = "unknown error";
                break;
            }

            return s;
        }

        /// <summary>
        /// Matches by prefix, case-sensitively, and takes the first branch that fits. For example
        /// "nlnVol1case3" gives the name for NLNVol1PatientCases. A name that fits no prefix gets
        /// the literal "Unknown package" rather than a packageToString result, and a null fileName
        /// throws.
        /// </summary>
        public string getPackageNameFromFileName(string fileName)
        {
            string s;

            if (fileName.StartsWith("trauma1") || fileName.StartsWith("lanvivia10Trauma1"))
            {
                s = packageToString(Package.TraumaPatientCases);
            }
            else if (fileName.StartsWith("emergency1") || fileName.StartsWith("lanvivia10Emergency1"))
            {
                s = packageToString(Package.EmergencyPatientCases);
            }
            else if (fileName.StartsWith("nlnVol2PatientCase"))
            {
                s = packageToString(Package.NLNVol2PatientCases);
            }
            else if (fileName.StartsWith("nlnVol1"))
            {
                s = packageToString(Package.NLNVol1PatientCases);
            }
            else if (fileName.StartsWith("aclsVol1x"))
            {
                s = packageToString(Package.ACLSVol1PatientCases);
            }
            else
            {
                s = "Unknown package";
            }

            return s;
        }

        unsafe void _dispose()
        {
            if (m_lManaged != null)
            {
                unsafe
                {
                    Module1.Licenses__scalarDeletingDestructor(m_lManaged, 1u);
                }
                m_lManaged = null;
            }
        }

        /// <summary>
        /// Always uses the primary machine id; newPackagesMerge calls Internal_addKey directly so
        /// it can pass the other id.
        /// </summary>
        public ReturnCode addKey(string key, string origin)
        {
            ReturnCode r;
            r = Internal_addKey(key, origin, m_iMachineId);
            return r;
        }

        public void deleteAllKeys()
        {
            unsafe
            {
                Module1.Licenses__deleteAllKeys(m_lManaged);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool needNewPackagesMerge()
        {
            string r;
            bool status;

            r = null;

            // A missing key gives false. The do/while(false) only serves as a block that break can
            // leave early.
            using (RegistryKey aclasVolx = Registry.LocalMachine.OpenSubKey(m_PATH_LICENSES))
            {
                if (aclasVolx == null)
                {
                    status = false;
                }
                else
                {
                    do
                    {
                        // The value must be stored as a string kind, or this cast throws.
                        r = (string) aclasVolx.GetValue(m_KEY_NEW_PACKAGES);
                        if (r != null && r.Length > 0) { status = true; break; }

                        r = (string) aclasVolx.GetValue(m_KEY_REMOVE_PACKAGES);
                        if (r != null && r.Length > 0) { status = true; break; }

                        status = false;
                    } while (false);
                }
            }

            return status;
        }

        /// <summary>
        /// Returns true whenever either pending value was non-empty, even if every entry in it was
        /// skipped, and false when neither was. A missing HKLM key throws.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool newPackagesMerge()
        {
            string[] segments;
            string[] workingOn = null;
            string valueX = null;
            
            string valuePkgId = null;
            string details = null;
            string thekey = null;
            string firstKey = null;
            string primaryKey = null;
            RegistryKey aclasVolx = null;

            String[] toDeletePlus = null;
            String strPkgToDelete = null;


            String valueY = null;

            aclasVolx = Registry.LocalMachine.OpenSubKey(m_PATH_LICENSES);
            if (aclasVolx == null)
            {
                throw new System.Exception("Licenses::newPackagesMerge() expected registry key was not found");
            }

            bool bRegChanged = false;


            // New_packages

            details = (string) aclasVolx.GetValue(m_KEY_NEW_PACKAGES);
            // Entries are separated by ';' and each has four comma fields: the key, its expected
            // code, the activation reply and the whence passed to Internal_activate. For example
            // "K1,AB-CD,R,User" is one entry.
            if (details != null && details.Length > 0)
            { 
                bRegChanged = true;

                char[] dcArray = { ';' };

                workingOn = details.Split(dcArray);

                for (int i = 0; i < workingOn.Length; i++)
                {
                    char[] delimiterChars = { ',' };
                    segments = workingOn[i].Split(delimiterChars);
                    // Entries with another field count are skipped, such as the empty entry after
                    // a trailing ';'.
                    if (segments.Length != 4)
                    {
                        continue;
                    }
                    primaryKey = segments[0];
                    if (primaryKey.Length == 0)
                    {
                        continue;
                    }
                    valuePkgId = segments[1];

                    firstKey = "";

                    // Drops the dashes so that "AB-CD" becomes "ABCD" before it is compared with
                    // the generated code.
                    for (int j = 0; j < valuePkgId.Length; j++)
                    {
                        if (valuePkgId[j] != '-')
                        {
                            firstKey = firstKey + valuePkgId[j];
                        }
                    }

                    valueX = segments[2];
                    
                    bool fallbackVid = false;
                    thekey = Internal_generateActivationCode(primaryKey, m_iMachineId);
                    // If the primary id's code differs, the second id is tried. If that one
                    // matches too, vid is the second id; otherwise the primary id is used even
                    // though neither matched.
                    if (String.Compare(firstKey, thekey) != 0)
                    {
                        thekey = Internal_generateActivationCode(primaryKey, m_iMachineId2);
                        if (String.Compare(firstKey, thekey) == 0)
                        {
                            fallbackVid = true;
                        }
                    }

                    valueY = segments[3];
                    ushort vid;
                    if (fallbackVid)
                    {
                        vid = m_iMachineId2;
                    }
                    else
                    {
                        vid = m_iMachineId;
                    }

                    // The results of adding and activating are not checked, and the loop goes on
                    // with the next entry either way.
                    Internal_addKey(primaryKey, "User", vid);
                    
                    Internal_activate(valueX, valueY, vid);
                }
            }

           
            // Remove_Packages


            strPkgToDelete = (string) aclasVolx.GetValue(m_KEY_REMOVE_PACKAGES);
            if (strPkgToDelete != null && strPkgToDelete.Length > 0)
            {
                bRegChanged = true;

                char[] charySplit = { ';' };

                // Ids are separated by ';'. Text that Int32.Parse rejects, such as an empty entry,
                // is skipped, and so is a zero.
                toDeletePlus = strPkgToDelete.Split(charySplit);

                for (int j = 0; j < toDeletePlus.Length; j++)
                {
                    String temp = toDeletePlus[j];

                    UInt32 pkgY = 0;

                    try
                    {
                        pkgY = (UInt32) Int32.Parse(temp);
                    } catch (Exception)
                    {
                        continue;
                    }

                    if (pkgY == 0)
                    {
                        continue;
                    }

                    deleteKeysWithPackageId(pkgY, true);
                }
            }


            bool bDone;

            if (!bRegChanged)
            {
                bDone = false;
            }
            else
            {
                bool status;
                // Storing comes before the pending values are deleted, so a throw here leaves them
                // in place and a later merge can retry.
                status = store();

                if (!status)
                {
                    throw (new System.Exception("Licenses::newPackagesMerge() cannot store license in registry"));
                }

                // The key is opened again with write access, because aclasVolx was opened
                // read-only.
                RegistryKey key2 = Registry.LocalMachine.OpenSubKey(m_PATH_LICENSES, true);
                if (key2 == null)
                {
                    throw (new System.Exception("Licenses::newPackagesMerge() expected registry key could not be opened for writing"));
                }

                key2.DeleteValue(m_KEY_NEW_PACKAGES, false);
                key2.DeleteValue(m_KEY_REMOVE_PACKAGES, false);

                bDone = true;
            }

            return bDone;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool load()
        {
            // The first source is the stored LICENSES value; only if that fails is the
            // SYSRND/INITIAL source tried.
            if (Internal_loadLicenses(true, m_PATH_LICENSES, m_KEY_LICENSES))
            {
                return true;
            }
            else if (Internal_loadLicenses(false, m_KEY_RANDOM, m_KEY_INITIAL))
            {
                // Writes the fallback result at once, so the next load finds it in the LICENSES
                // value.
                return store();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the native serialized wide string into a managed string and writes it as REG_SZ,
        /// creating the HKLM key if it is missing. This method returns true or throws.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool store()
        {
            String value = null;
            RegistryKey theMan = null;

            unsafe
            {
                char* pStr;

                pStr = Module1.WStringData(Module1.Licenses__store(m_lManaged));

                value = new string(pStr);
            }

            theMan = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(m_PATH_LICENSES);
            if (theMan == null)
            {
                throw new System.Exception("Licenses::store() registry key could not be created");
            }

            theMan.SetValue(m_KEY_LICENSES, value, RegistryValueKind.String);
            return true;
        }

        public Package[] acquirablePackages()
        {
            int i;
            List<Package> packages = null;
            List<LicenseInfo> all = null;

            all = allPackages();
            packages = new List<Package>();

            for (i = 0; i < all.Count; i++)
            {
                LicenseInfo info = all[i];

                // A license with daysRemaining equal to 0 still counts; at -1 it is left out.
                if (info.validMachine && info.activated && !info.deleted
                    && info.daysRemaining >= 0)
                {
                    packages.Add(info.packageId);
                }
            }

            // Must run after the filtering, because the packages it adds depend on which base
            // packages survived it.
            include9xx(packages);
            return packages.ToArray();
        }

        public int getMachineId()
        {
            return m_iMachineId;
        }

        public string generateActivationCode(string key)
        {
            string s = null;
            s = Internal_generateActivationCode(key, m_iMachineId);
            return s;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool activate(string activationReply, string whence)
        {
            bool status;
            status = Internal_activate(activationReply, whence, m_iMachineId);
            return status;
        }

        /// <summary>
        /// Joins the numeric ids with ';' and no trailing separator, for example "951;263;267".
        /// With no packages the result is an empty string.
        /// </summary>
        public string getFormattedLicenseString()
        {
            string s = null;
            int i;
            Package[] pkgs = null;

            s = "";

            pkgs = acquirablePackages();

            for (i = 0; i < pkgs.Length; i++)
            {
                if (i > 0) {
                    s = s + ";";
                }
                int pkg = (int) pkgs[i];
                s = s + pkg;
            }

            return s;
        }

        /// <summary>
        /// These are exactly the three packages that include9xx can add.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isPackageHidden(Package package)
        {
            switch (package)
            {
                case Package.SimMan3Scenario_266:
                case Package.SimMan3Scenario_267:
                case Package.SimMan3Scenario_268:
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends packages to the list passed in and does not check for duplicates.
        /// </summary>
        void include9xx(List<Package> packages)
        {
            RegistryKey aclasVolx = null;
            string val = null;
            bool bPremiumUpgraded;


            bool bSimSt;
            if (packages.Contains(Package.SimManStandard))
            {
                bSimSt = true;
            }
            else
            {
                bSimSt = false;
            }

            bool bSimEs;
            if (packages.Contains(Package.SimManEssential))
            {
                bSimEs = true;
            }
            else
            {
                bSimEs = false;
            }

            bool bSimEss;
            if (packages.Contains(Package.SimManEssentialBleeding))
            {
                bSimEss = true;
            }
            else
            {
                bSimEss = false;
            }

            bPremiumUpgraded = false;
            aclasVolx = Registry.LocalMachine.OpenSubKey(m_PATH_LICENSES);
            if (aclasVolx != null)
            {
                val = (string) aclasVolx.GetValue(m_KEY_UPGRADE_CODE);
                // Only a value of exactly "P" counts; "p" or "P1" does not.
                if (val != null && val.Length == 1 && val[0] == 'P')
                {
                    bPremiumUpgraded = true;
                }
            }

            if (bSimSt && bPremiumUpgraded)
            {
                packages.Add(Package.SimMan3Scenario_266);
            }

            if (bSimSt || bSimEs || bSimEss)
            {
                if (bPremiumUpgraded)
                {
                    packages.Add(Package.SimMan3Scenario_267);
                }
            }

            // && binds tighter than ||, so this reads bSimEs || bSimEss || (bSimSt &&
            // bPremiumUpgraded). With [SimManStandard] and "P", the list gains 266, 267 and 268;
            // with [SimManEssential] and no upgrade, it gains only 268.
            if (bSimEs || bSimEss || bSimSt && bPremiumUpgraded)
            {
                packages.Add(Package.SimMan3Scenario_268);
            }

        }

        /// <summary>
        /// When bDisposing is false nothing is released here.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
        {
            if (bDisposing)
            {
                _dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization once the native object has been released.
            GC.SuppressFinalize(this);
        }
    }
}
