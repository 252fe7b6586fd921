/*
 * Wraps an unmanaged license store behind Licenses. The constructor obtains the handle m_lManaged
 * and two machine ids, and every other method passes that handle to Module1 calls. Strings are
 * pinned with fixed so the callee receives char pointers that stay in place during each call.
 * License data comes either straight from a string or from a string value in the local-machine
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Win32;

namespace NetLicenses
{
    public partial class Licenses
    {
        /// <summary>
        /// Private, so instances are created only from inside the class; the ids for indexes 0 and
        /// 1 are read once here.
        /// </summary>
        private unsafe Licenses()
        {
            m_lManaged = Module1.Licenses__ctor();
            m_iMachineId = Module1.Licenses__getMachineId(m_lManaged, 0);
            m_iMachineId2 = Module1.Licenses__getMachineId(m_lManaged, 1);
        }

        private unsafe ReturnCode Internal_addKey(string key, string origin, ushort machineId)
        {
            // A null string pins as a null pointer. The pointers are valid only inside this block,
            // so the callee must not keep them.
            fixed (char* pKey = key, pOrigin = origin)
            {
                // The integer result is cast to ReturnCode.
                return (ReturnCode)Module1.Licenses__addKey(m_lManaged, pKey, pOrigin, machineId);
            }
        }

        private unsafe string Internal_generateActivationCode(string key, ushort machineId)
        {
            fixed (char* pKey = key)
            {
                // new string(char*) copies the characters up to the first null, so the result does
                // not depend on the returned buffer afterwards.
                return new string(Module1.Licenses__generateActivationCode(m_lManaged, pKey, machineId));
            }
        }

        private unsafe bool Internal_activate(string reply, string whence, ushort machineId)
        {
            fixed (char* pReply = reply, pWhence = whence)
            {
                return Module1.Licenses__activate(m_lManaged, pReply, pWhence, machineId);
            }
        }

        private unsafe bool Internal_loadLicenses(bool fromRegistry, string path, string value)
        {
            // When fromRegistry is false, value is itself the license data.
            string data = value;
            if (fromRegistry)
            {
                // Otherwise path is a subkey of the local machine hive and value is the name of a
                // value in it; a missing key, a missing value or a non-string value returns false
                // without calling load.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    data = key == null ? null : key.GetValue(value) as string;
                }
                if (data == null)
                {
                    return false;
                }
            }
            fixed (char* pData = data)
            {
                return Module1.Licenses__load(m_lManaged, pData);
            }
        }

        public unsafe List<LicenseInfo> allPackages()
        {
            List<LicenseInfo> all = new List<LicenseInfo>();
            // The count is requested again on each pass.
            for (int i = 0; i < Module1.Licenses__count(m_lManaged); i++)
            {
                all.Add(Module1.Licenses__info(m_lManaged, i));
            }
            return all;
        }

        public unsafe void deleteKeysWithPackageId(uint packageId, bool deleteAll)
        {
            Module1.Licenses__deleteKeysWithPackageId(m_lManaged, packageId, deleteAll);
        }

        // The name kept in the registry (PACKAGE_NAME_<id>), else the first name the enum declares
        // for the value: Enum.ToString may pick any of the names that share a value.
        public string packageToString(Package package)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(m_PATH_LICENSES))
            {
                // Example: a package numbered 5 is looked up under the value name made of the
                // prefix followed by "5".
                string name = key == null ? null : key.GetValue(m_KEY_PACKAGE_NAME + (int)package) as string;
                if (!String.IsNullOrEmpty(name))
                {
                    return name;
                }
            }
            foreach (FieldInfo field in typeof(Package).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if ((Package)field.GetValue(null) == package)
                {
                    return field.Name;
                }
            }
            // The number as text, for a value that matches no declared name, such as one cast from
            // an unlisted int.
            return ((int)package).ToString();
        }
    }
}
