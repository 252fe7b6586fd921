// Stand-in for the native licence engine that NetLicenses wraps (the C++ Licenses object and its
// Module1 entry points). The engine is the licence check itself and is not rebuilt: this stand-in
// always refuses. It holds no key, accepts no key, activates nothing and licenses no package.
using System;
using System.Runtime.InteropServices;

internal struct NativeLicenses
{
    public int keyCount;
}

internal unsafe partial class Module1
{
    private static readonly IntPtr s_empty = Marshal.AllocHGlobal(sizeof(char));

    static Module1()
    {
        *(char*)s_empty = '\0';
    }

    internal static NativeLicenses* Licenses__ctor()
    {
        NativeLicenses* self = (NativeLicenses*)Marshal.AllocHGlobal(sizeof(NativeLicenses));
        self->keyCount = 0;
        return self;
    }

    internal static ushort Licenses__getMachineId(NativeLicenses* self, int which) => 0;

    // Every key fails the signature check.
    internal static int Licenses__addKey(NativeLicenses* self, char* key, char* origin, ushort machineId) => 15;

    internal static char* Licenses__generateActivationCode(NativeLicenses* self, char* key, ushort machineId) => (char*)s_empty;

    internal static bool Licenses__activate(NativeLicenses* self, char* reply, char* whence, ushort machineId) => false;

    // An empty list (or the initial one) loads; a list that holds keys does not, since no key verifies.
    internal static bool Licenses__load(NativeLicenses* self, char* data) => *data == '\0' || new string(data) == "INITIAL";

    internal static int Licenses__count(NativeLicenses* self) => self->keyCount;

    internal static NetLicenses.LicenseInfo Licenses__info(NativeLicenses* self, int index) => throw new ArgumentOutOfRangeException(nameof(index));

    internal static void Licenses__deleteKeysWithPackageId(NativeLicenses* self, uint packageId, bool deleteAll) { }

    internal static void* Licenses__store(NativeLicenses* self) => (void*)s_empty;

    internal static char* WStringData(void* s) => (char*)s;

    internal static void Licenses__deleteAllKeys(NativeLicenses* self) => self->keyCount = 0;

    internal static void Licenses__scalarDeletingDestructor(NativeLicenses* self, uint flags)
    {
        if ((flags & 1u) != 0)
        {
            Marshal.FreeHGlobal((IntPtr)self);
        }
    }
}
