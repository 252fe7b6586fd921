internal unsafe partial class Module1
{
    /// <summary>
    /// Reinterprets the ggcl.detail.bfc pointer as std.bfm* and hands it to iqi, so a bfc must have
    /// bfm's layout for this call to be valid.
    /// </summary>
    internal static void ixu(ggcl.detail.bfc* a)
    {
        iqi((std.bfm*)a);
    }

    internal static void ixv(std.bfm* a)
    {
        // Forwards to iqi like ixu does, but without a cast, because the argument already has the
        // type iqi takes.
        iqi(a);
    }

    internal static void ixw(std.bfn* a)
    {
        // Forwards the pointer unchanged to iqo. Nothing is read or written here.
        iqo(a);
    }

    internal static void ixx(std.bgz* a)
    {
        ivg(a);
    }

    /// <summary>
    /// Returns the pointer unchanged, with no copy or dereference, so a null argument comes back as
    /// null.
    /// </summary>
    internal static Scripting.ActionVariable* ixz(Scripting.ActionVariable* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Constructs the element in place at _Ptr. If the copy step throws, constructed stays false and
    /// the finally block frees the storage at the original address before the exception escapes. A
    /// null _Ptr skips construction without being treated as an error.
    /// </summary>
    internal static void iya(std.bil* _Al, Scripting.ActionVariable* _Ptr, Scripting.ActionVariable* a)
    {
        var constructed = false;
        try {
            // Because of this null test, a null _Ptr still reaches constructed = true, so the
            // finally block never calls delete for it.
            if (_Ptr != null) {
                iyg(_Ptr, a);
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal static Scripting.TestVariable* iyb(Scripting.TestVariable* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Uses the same guarded-construct pattern as iya, but for TestVariable, with iyh doing the
    /// copy. _Al is never read.
    /// </summary>
    internal static void iyc(std.biq* _Al, Scripting.TestVariable* _Ptr, Scripting.TestVariable* a)
    {
        var constructed = false;
        try {
            if (_Ptr != null) {
                iyh(_Ptr, a);
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal static void iyd(std.blj* _Al, ggcl.detail.blc* _Ptr)
    {
    }

    /// <summary>
    /// Behaves exactly like iya; only the parameter names differ, and a is not read.
    /// </summary>
    internal static void iye(std.bil* a, Scripting.ActionVariable* _Ptr, Scripting.ActionVariable* _Val)
    {
        var constructed = false;
        try {
            if (_Ptr != null) {
                iyg(_Ptr, _Val);
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(_Ptr, _Ptr);
            }
        }
    }

    /// <summary>
    /// Behaves exactly like iyc; the allocator argument a is not read.
    /// </summary>
    internal static void iyf(std.biq* a, Scripting.TestVariable* _Ptr, Scripting.TestVariable* _Val)
    {
        var constructed = false;
        try {
            if (_Ptr != null) {
                iyh(_Ptr, _Val);
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal static void iyi(std.blj* a, ggcl.detail.blc* _Ptr)
    {
    }

    /// <summary>
    /// SpecialName marks this as an operator-style member. It reinterprets both operands as
    /// std.bfm* for iyn and returns a, so assignments can be chained.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    internal static ggcl.detail.bfc* iym(ggcl.detail.bfc* a, ggcl.detail.bfc* A_0)
    {
        iyn((std.bfm*)a, (std.bfm*)A_0);
        return a;
    }

    /// <summary>
    /// Copies the 32-bit word at offset 0 of a into b and returns b. iys is the twin that copies
    /// the word at offset 4.
    /// </summary>
    internal static std.bev* iyr(std.bfm* a, std.bev* b)
    {
        *(int*)b = *(int*)a;
        return b;
    }

    /// <summary>
    /// Reads the second 32-bit word of a (byte offset 4). For example, for a block whose words are
    /// 0x100 and 0x140, b receives 0x140.
    /// </summary>
    internal static std.bev* iys(std.bfm* a, std.bev* b)
    {
        *(int*)b = *(int*)((nint)a + 4);
        return b;
    }

    /// <summary>
    /// Zero-fills the first 12 bytes of a as three 32-bit words and ignores A_0. iyx, izb and izf
    /// repeat the same three stores for their own types.
    /// </summary>
    internal static std.bgv* iyt(std.bgv* a, std.bjn* A_0)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        return a;
    }

    /// <summary>
    /// Returns b and ignores a. iyy, izc, izg, izt, izu, izv and izw have the same shape.
    /// </summary>
    internal static std.bgw* iyu(std.bgw* a, std.bgw* b)
    {
        return b;
    }

    /// <summary>
    /// Copies word 0 of a into b, like iyr does for std.bfm.
    /// </summary>
    internal static std.bew* iyv(std.bfn* a, std.bew* b)
    {
        *(int*)b = *(int*)a;
        return b;
    }

    internal static std.bew* iyw(std.bfn* a, std.bew* b)
    {
        *(int*)b = *(int*)((nint)a + 4);
        return b;
    }

    internal static std.bha* iyx(std.bha* a, std.bjo* A_0)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        return a;
    }

    internal static std.bhb* iyy(std.bhb* a, std.bhb* b)
    {
        return b;
    }

    /// <summary>
    /// Copies word 0 and returns b. iza, izd and ize do the same for word 4 or for other types.
    /// </summary>
    internal static std.bex* iyz(std.bgz* a, std.bex* b)
    {
        *(int*)b = *(int*)a;
        return b;
    }

    internal static std.bex* iza(std.bgz* a, std.bex* b)
    {
        *(int*)b = *(int*)((nint)a + 4);
        return b;
    }

    internal static std.bld* izb(std.bld* a, std.blj* A_0)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        return a;
    }

    internal static std.ble* izc(std.ble* a, std.ble* b)
    {
        return b;
    }

    internal static std.bey* izd(std.bfq* a, std.bey* b)
    {
        *(int*)b = *(int*)a;
        return b;
    }

    internal static std.bey* ize(std.bfq* a, std.bey* b)
    {
        *(int*)b = *(int*)((nint)a + 4);
        return b;
    }

    internal static std.bhm* izf(std.bhm* a, std.bjr* A_0)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        return a;
    }

    internal static std.bhn* izg(std.bhn* a, std.bhn* b)
    {
        return b;
    }

    /// <summary>
    /// Returns a without touching _Right, so any state a already holds stays as it was.
    /// </summary>
    internal static std.bgw* irq(std.bgw* a, std.bjn* _Right)
    {
        return a;
    }

    internal static std.bjn* izh(std.bjn* a, std.bjn* _Al)
    {
        return a;
    }

    /// <summary>
    /// Takes only the target pointer. After the three zero stores, every word that iyr- or
    /// iys-style readers fetch from this block reads 0.
    /// </summary>
    internal static std.bln* izi(std.bln* a)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        return a;
    }

    internal static std.bhb* irv(std.bhb* a, std.bjo* _Right)
    {
        return a;
    }

    internal static std.bjo* izj(std.bjo* a, std.bjo* _Al)
    {
        return a;
    }

    internal static std.blo* izk(std.blo* a)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        return a;
    }

    internal static std.ble* ivm(std.ble* a, std.blj* _Right)
    {
        return a;
    }

    internal static std.blj* izl(std.blj* a, std.blj* _Al)
    {
        return a;
    }

    internal static std.blp* izm(std.blp* a)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        return a;
    }

    internal static std.bhn* isa(std.bhn* a, std.bjr* _Right)
    {
        return a;
    }

    internal static std.bjr* izn(std.bjr* a, std.bjr* _Al)
    {
        return a;
    }

    internal static std.blq* izo(std.blq* a)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        return a;
    }

    /// <summary>
    /// Stores _Parg, truncated to 32 bits, in the first word of a and ignores _Pvector. jan reads
    /// the same word back, so izp followed by jan returns the original pointer whenever it fits in
    /// 32 bits.
    /// </summary>
    internal static std.bev* izp(std.bev* a, ggcl.bgu* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)a = (int)_Parg;
        return a;
    }

    /// <summary>
    /// Performs the same single-word store as izp; jao is the matching reader.
    /// </summary>
    internal static std.bew* izq(std.bew* a, std.bgz* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)a = (int)_Parg;
        return a;
    }

    /// <summary>
    /// Performs the same single-word store as izp; jap is the matching reader.
    /// </summary>
    internal static std.bex* izr(std.bex* a, ggcl.detail.blc* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)a = (int)_Parg;
        return a;
    }

    /// <summary>
    /// Performs the same single-word store as izp; jaq is the matching reader.
    /// </summary>
    internal static std.bey* izs(std.bey* a, Aid.Algorithm* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)a = (int)_Parg;
        return a;
    }

    internal static std.bjn* izt(std.bjn* a, std.bjn* b)
    {
        return b;
    }

    internal static std.bjo* izu(std.bjo* a, std.bjo* b)
    {
        return b;
    }

    internal static std.blj* izv(std.blj* a, std.blj* b)
    {
        return b;
    }

    internal static std.bjr* izw(std.bjr* a, std.bjr* b)
    {
        return b;
    }

    /// <summary>
    /// Passes _First, _Last, _Dest and _Al to jar unchanged, adds a default-valued
    /// _Nonscalar_ptr_iterator_tag as the fifth argument, and returns jar's result as is.
    /// </summary>
    internal static ggcl.bgu* jag(ggcl.bgu* _First, ggcl.bgu* _Last, ggcl.bgu* _Dest, std.bgw* _Al)
    {
        return jar(_First, _Last, _Dest, _Al, default(std._Nonscalar_ptr_iterator_tag));
    }

    internal static std.bgz* jai(std.bgz* _First, std.bgz* _Last, std.bgz* _Dest, std.bhb* _Al)
    {
        return jas(_First, _Last, _Dest, _Al, default(std._Nonscalar_ptr_iterator_tag));
    }

    internal static ggcl.detail.blc* jak(ggcl.detail.blc* _First, ggcl.detail.blc* _Last, ggcl.detail.blc* _Dest, std.ble* _Al)
    {
        return jat(_First, _Last, _Dest, _Al, default(std._Nonscalar_ptr_iterator_tag));
    }

    internal static Aid.Algorithm* jam(Aid.Algorithm* _First, Aid.Algorithm* _Last, Aid.Algorithm* _Dest, std.bhn* _Al)
    {
        return jau(_First, _Last, _Dest, _Al, default(std._Nonscalar_ptr_iterator_tag));
    }

    /// <summary>
    /// Reverses izp: reinterprets the first 32-bit word of a as a ggcl.bgu pointer, so a word of 0
    /// yields null.
    /// </summary>
    internal static ggcl.bgu* jan(std.bev* a)
    {
        return (ggcl.bgu*)*(int*)a;
    }

    internal static std.bgz* jao(std.bew* a)
    {
        return (std.bgz*)*(int*)a;
    }

    internal static ggcl.detail.blc* jap(std.bex* a)
    {
        return (ggcl.detail.blc*)*(int*)a;
    }

    internal static Aid.Algorithm* jaq(std.bey* a)
    {
        return (Aid.Algorithm*)*(int*)a;
    }

    /// <summary>
    /// Returns a default tag whatever the two pointers are, since neither is read. mqn, mqr and mqo
    /// do the same for their element types.
    /// </summary>
    internal static std._Nonscalar_ptr_iterator_tag mqm(ggcl.bgu* A_0, ggcl.bgu* A_1)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static std._Nonscalar_ptr_iterator_tag mqn(std.bgz* A_0, std.bgz* A_1)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static std._Nonscalar_ptr_iterator_tag mqr(ggcl.detail.blc* A_0, ggcl.detail.blc* A_1)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal static std._Nonscalar_ptr_iterator_tag mqo(Aid.Algorithm* A_0, Aid.Algorithm* A_1)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Guarded construct for std.bgz through iyp, following iya's rule: a null _Ptr is skipped, and
    /// only an exception thrown from iyp leads to the delete in finally.
    /// </summary>
    internal static void jaw(std.bhb* a, std.bgz* _Ptr, std.bgz* b)
    {
        var constructed = false;
        try {
            if (_Ptr != null) {
                iyp(_Ptr, b);
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(_Ptr, _Ptr);
            }
        }
    }

    /// <summary>
    /// Uses the same guarded-construct pattern for Aid.Algorithm, with iyk doing the copy.
    /// </summary>
    internal static void jay(std.bhn* a, Aid.Algorithm* _Ptr, Aid.Algorithm* b)
    {
        var constructed = false;
        try {
            if (_Ptr != null) {
                iyk(_Ptr, b);
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal static ggcl.bgu* jaz(ggcl.bgu* _Arg)
    {
        return _Arg;
    }

    internal static std.bgz* jbb(std.bgz* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same as jaw except that the first parameter is typed std.bjo*. Neither method reads that
    /// parameter.
    /// </summary>
    internal static void jbc(std.bjo* _Al, std.bgz* _Ptr, std.bgz* a)
    {
        var constructed = false;
        try {
            if (_Ptr != null) {
                iyp(_Ptr, a);
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal static ggcl.detail.blc* jbd(ggcl.detail.blc* _Arg)
    {
        return _Arg;
    }

    internal static Aid.Algorithm* jbf(Aid.Algorithm* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same as jay with a std.bjr* first parameter, which is not read.
    /// </summary>
    internal static void jbg(std.bjr* _Al, Aid.Algorithm* _Ptr, Aid.Algorithm* a)
    {
        var constructed = false;
        try {
            if (_Ptr != null) {
                iyk(_Ptr, a);
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(_Ptr, _Ptr);
            }
        }
    }

    /// <summary>
    /// Identical to jbc; only the parameter names differ.
    /// </summary>
    internal static void jbi(std.bjo* a, std.bgz* _Ptr, std.bgz* _Val)
    {
        var constructed = false;
        try {
            if (_Ptr != null) {
                iyp(_Ptr, _Val);
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(_Ptr, _Ptr);
            }
        }
    }

    /// <summary>
    /// Identical to jbg; only the parameter names differ.
    /// </summary>
    internal static void jbk(std.bjr* a, Aid.Algorithm* _Ptr, Aid.Algorithm* _Val)
    {
        var constructed = false;
        try {
            if (_Ptr != null) {
                iyk(_Ptr, _Val);
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(_Ptr, _Ptr);
            }
        }
    }

    /// <summary>
    /// Returns b and ignores a.
    /// </summary>
    internal static std.tx* jbl(std.ed* a, std.tx* b)
    {
        return b;
    }

    internal static CWnd* CWnd__FindWindow(sbyte* lpszClassName, sbyte* lpszWindowName)
    {
        // FindWindowA compares the class and window names as ANSI strings and returns a null
        // handle when no window matches. Whatever handle it returns is passed to lzk for the CWnd*
        // result.
        return lzk(FindWindowA(lpszClassName, lpszWindowName));
    }

    internal static void CWnd__UpdateWindow(CWnd* a)
    {
        // Reads the window handle from byte offset 32 of the CWnd object and passes it to
        // UpdateWindow.
        UpdateWindow((HWND__*)*(int*)((nint)a + 32));
    }

    internal static int MessageBox(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType)
    {
        // Passes lpText and lpCaption straight to the ANSI MessageBoxA and returns its result
        // unchanged. That result is the chosen button's ID, or 0 on failure.
        return MessageBoxA(hWnd, lpText, lpCaption, uType);
    }

    internal static sbyte* strstr(sbyte* _Str, sbyte* _SubStr)
    {
        // Forwards both strings to mqs and returns its result.
        return mqs(_Str, _SubStr);
    }

    internal static HICON__* CWinApp__LoadCursor(CWinApp* a, sbyte* lpszResourceName)
    {
        // Finds the module that holds the resource by calling AfxFindResourceHandle with resource
        // type 12, then loads the cursor from that module with LoadCursorA. The CWinApp pointer a
        // is not used.
        return LoadCursorA(AfxFindResourceHandle(lpszResourceName, (sbyte*)12), lpszResourceName);
    }

    internal static HICON__* CWinApp__LoadIcon(CWinApp* a, uint nIDResource)
    {
        // Keeps only the low 16 bits, so the ID can travel as an integer resource name inside a
        // pointer. For example, 0x10065 becomes 0x0065. The same value is used both for the lookup
        // and for LoadIconW.
        var resourceId = (ushort)nIDResource;
        return LoadIconW(AfxFindResourceHandle((sbyte*)resourceId, (sbyte*)14), (sbyte*)resourceId);
    }

    internal static ATL.IAtlStringMgr* jbt()
    {
        // Forwards to AfxGetStringManager and returns its result.
        return AfxGetStringManager();
    }

    internal static void jdh()
    {
        // Hands jdi to _atexit_m to run at process exit. The method keeps no flag of its own, so
        // each call passes jdi again.
        _atexit_m((delegate*<void>)(&jdi));
    }

    internal static void jdj()
    {
        // Runs fyj and only then sets the shared flag cvp, so if fyj throws, cvp keeps its earlier
        // value. jfg and jkm use the same two steps.
        fyj();
        cvp = true;
    }

    internal static void jfe()
    {
        // Hands jff to _atexit_m in the same way jdh hands over jdi.
        _atexit_m((delegate*<void>)(&jff));
    }

    internal static void jfg()
    {
        fyj();
        cvp = true;
    }

    /// <summary>
    /// Stores the holder pointer, truncated to 32 bits, as the wrapper's only word. The wrapper
    /// then owns it, because XmlNodeWrapper__dtor frees that holder.
    /// </summary>
    internal static ManagedXML.XmlNodeWrapper* XmlNodeWrapper__ctor(ManagedXML.XmlNodeWrapper* a, ManagedXML.Holder* holder)
    {
        *(int*)a = (int)holder;
        return a;
    }

    /// <summary>
    /// Uses the same single-word store as XmlNodeWrapper__ctor, paired with
    /// XmlNodeListWrapper__dtor, which frees the list holder.
    /// </summary>
    internal static ManagedXML.XmlNodeListWrapper* XmlNodeListWrapper__ctor(ManagedXML.XmlNodeListWrapper* a, ManagedXML.NodeListHolder* holder)
    {
        *(int*)a = (int)holder;
        return a;
    }

    internal static void jfm(utf8.invalid_utf16* a)
    {
        // Passes a to lxg after reinterpreting it as std.exception*.
        lxg((std.exception*)a);
    }

    internal static object NodeHolder__getNode(ManagedXML.NodeHolder* a)
    {
        // NodeHolder keeps its GC handle at byte offset 4, while the parser, document, list and
        // enumerator holders keep theirs at offset 0. The address is therefore adjusted before jht
        // reads the target.
        return jht((bob*)((nint)a + 4));
    }

    internal static void NodeHolder__setNode(ManagedXML.NodeHolder* a, object obj)
    {
        // The cast throws InvalidCastException when obj is not an XmlNode. A null obj passes the
        // cast and clears the handle's target.
        jhs((bob*)((nint)a + 4), (System.Xml.XmlNode)obj);
    }

    internal static void XmlNodeWrapper__dtor(ManagedXML.XmlNodeWrapper* a)
    {
        // Reads the holder pointer from the wrapper's first word. A zero word means there is
        // nothing to free.
        var holder = (ManagedXML.NodeHolder*)*(int*)a;
        if (holder != null) {
            // The handle is freed before the holder memory is deleted, because jhr still reads the
            // handle word inside the holder.
            jhr((bob*)((nint)holder + 4));
            delete(holder);
        }
    }

    /// <summary>
    /// Destructor helper: it always releases the node handle, and it frees the memory only when bit
    /// 0 of flags is set. When that bit is clear, the caller owns the storage, for example an array
    /// element or embedded object.
    /// </summary>
    internal static void* NodeHolder__scalarDeletingDestructor(ManagedXML.NodeHolder* a, uint flags)
    {
        jhr((bob*)((nint)a + 4));
        if ((flags & 1u) != 0u) {
            delete(a);
        }
        return a;
    }

    internal static void NodeHolder__dtor(ManagedXML.NodeHolder* a)
    {
        // Frees only the handle and leaves the memory to the caller, matching the flag-clear path
        // of the scalar deleting destructor.
        jhr((bob*)((nint)a + 4));
    }

    internal static ManagedXML.NodeListHolder* NodeListHolder__ctor(ManagedXML.NodeListHolder* a)
    {
        // Places a GC handle with a null target in the holder's first word. A list is attached
        // later through jho.
        jhm((boa*)a);
        return a;
    }

    internal static void XmlNodeListWrapper__dtor(ManagedXML.XmlNodeListWrapper* a)
    {
        // Follows the same teardown order as XmlNodeWrapper__dtor, except that the list handle
        // sits at offset 0 of the holder.
        var holder = (ManagedXML.NodeListHolder*)*(int*)a;
        if (holder != null) {
            jhn((boa*)holder);
            delete(holder);
        }
    }

    /// <summary>
    /// Same flag rule as NodeHolder__scalarDeletingDestructor: bit 0 of flags decides whether the
    /// memory itself is deleted after the handle is freed.
    /// </summary>
    internal static void* NodeListHolder__scalarDeletingDestructor(ManagedXML.NodeListHolder* a, uint flags)
    {
        jhn((boa*)a);
        if ((flags & 1u) != 0u) {
            delete(a);
        }
        return a;
    }

    internal static void NodeListHolder__dtor(ManagedXML.NodeListHolder* a)
    {
        jhn((boa*)a);
    }

    /// <summary>
    /// Builds an enumerator over the wrapped node list in two heap steps. If the holder allocation
    /// returns null, holder stays null and is still passed on to jhl, so the failure case is not
    /// guarded past the constructor.
    /// </summary>
    internal static ManagedXML.bnx* XmlNodeListWrapper__getEnumerator(ManagedXML.XmlNodeListWrapper* a)
    {
        ManagedXML.bnx* result;
        var memory = (ManagedXML.EnumeratorHolder*)@new(4u);
        var constructed = false;
        ManagedXML.EnumeratorHolder* holder;
        try {
            if (memory != null) {
                jhj((bnz*)memory);
                holder = memory;
            }
            else {
                holder = null;
            }
            constructed = true;
        }
        finally {
            // constructed is set only after the holder constructor returns; if that constructor
            // throws, the raw block is freed here so the allocation does not leak, and the
            // exception keeps propagating.
            if (!constructed) {
                delete(memory);
            }
        }
        // Gets the XmlNodeList through the holder in a's first word, asks it for a fresh
        // enumerator, and stores that enumerator as the new holder's handle target. Each call
        // therefore yields an independent enumerator positioned before the first node.
        jhl((bnz*)holder, jhp((boa*)*(int*)a).GetEnumerator());
        // The 4-byte result's single word receives the holder pointer, so the result owns the
        // holder. jid frees both.
        var wrapperMemory = (ManagedXML.bnx*)@new(4u);
        var wrapperConstructed = false;
        try {
            if (wrapperMemory != null) {
                *(int*)wrapperMemory = (int)holder;
                result = wrapperMemory;
            }
            else {
                result = null;
            }
            wrapperConstructed = true;
        }
        finally {
            if (!wrapperConstructed) {
                delete(wrapperMemory);
            }
        }
        return result;
    }

    internal static ManagedXML.EnumeratorHolder* EnumeratorHolder__ctor(ManagedXML.EnumeratorHolder* a)
    {
        // Performs the same handle set-up as the first step of XmlNodeListWrapper__getEnumerator,
        // for a holder whose memory the caller supplies.
        jhj((bnz*)a);
        return a;
    }

    /// <summary>
    /// Allocates a document holder, fills its handle with a new XmlDocument, and stores the holder
    /// in the wrapper's first word. Teardown in XmlDocumentWrapper__dtor must pair with this.
    /// </summary>
    internal static ManagedXML.XmlDocumentWrapper* XmlDocumentWrapper__ctor(ManagedXML.XmlDocumentWrapper* a)
    {
        var memory = (ManagedXML.DocumentHolder*)@new(4u);
        var constructed = false;
        ManagedXML.DocumentHolder* holder;
        try {
            if (memory != null) {
                jhv((boc*)memory);
                holder = memory;
            }
            else {
                holder = null;
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(memory);
            }
        }
        // jhv left the handle target null, so the document becomes reachable through the holder
        // only after this store.
        jhx((boc*)holder, new System.Xml.XmlDocument());
        *(int*)a = (int)holder;
        return a;
    }

    internal static ManagedXML.DocumentHolder* DocumentHolder__ctor(ManagedXML.DocumentHolder* a)
    {
        // Gives caller-supplied memory the empty document handle that XmlDocumentWrapper__ctor
        // creates for its own allocation.
        jhv((boc*)a);
        return a;
    }

    internal static void XmlDocumentWrapper__dtor(ManagedXML.XmlDocumentWrapper* a)
    {
        // Reverses XmlDocumentWrapper__ctor: the document handle is freed first, then the 4-byte
        // holder block.
        var holder = (ManagedXML.DocumentHolder*)*(int*)a;
        if (holder != null) {
            jhw((boc*)holder);
            delete(holder);
        }
    }

    /// <summary>
    /// Same flag rule: bit 0 of flags requests delete after the document handle is freed.
    /// </summary>
    internal static void* DocumentHolder__scalarDeletingDestructor(ManagedXML.DocumentHolder* a, uint flags)
    {
        jhw((boc*)a);
        if ((flags & 1u) != 0u) {
            delete(a);
        }
        return a;
    }

    internal static void DocumentHolder__dtor(ManagedXML.DocumentHolder* a)
    {
        jhw((boc*)a);
    }

    internal static ManagedXML.ManagedXmlParserWrapper* ManagedXmlParserWrapper__ctor(ManagedXML.ManagedXmlParserWrapper* a)
    {
        // Built in the same order as XmlDocumentWrapper__ctor. It allocates a 4-byte holder and
        // gives it an empty GC handle. It then sets the handle's target to a new ManagedXMLParser
        // and stores the holder in the wrapper's first word.
        var memory = (ManagedXML.ParserHolder*)@new(4u);
        var constructed = false;
        ManagedXML.ParserHolder* holder;
        try {
            if (memory != null) {
                jhf((bny*)memory);
                holder = memory;
            }
            else {
                holder = null;
            }
            constructed = true;
        }
        finally {
            if (!constructed) {
                delete(memory);
            }
        }
        jhh((bny*)holder, new ManagedXML.ManagedXMLParser());
        *(int*)a = (int)holder;
        return a;
    }

    internal static ManagedXML.ParserHolder* ParserHolder__ctor(ManagedXML.ParserHolder* a)
    {
        jhf((bny*)a);
        return a;
    }

    internal static void ManagedXmlParserWrapper__dtor(ManagedXML.ManagedXmlParserWrapper* a)
    {
        // Reverses ManagedXmlParserWrapper__ctor: jhg releases the parser handle, then the holder
        // block is deleted. A zero word skips both.
        var holder = (ManagedXML.ParserHolder*)*(int*)a;
        if (holder != null) {
            jhg((bny*)holder);
            delete(holder);
        }
    }

    /// <summary>
    /// Same flag rule: bit 0 of flags requests delete after the parser handle is freed.
    /// </summary>
    internal static void* ParserHolder__scalarDeletingDestructor(ManagedXML.ParserHolder* a, uint flags)
    {
        jhg((bny*)a);
        if ((flags & 1u) != 0u) {
            delete(a);
        }
        return a;
    }

    internal static void ParserHolder__dtor(ManagedXML.ParserHolder* a)
    {
        jhg((bny*)a);
    }

    /// <summary>
    /// Stores the _Cont pointer, truncated to 32 bits, in the first word of a and returns a.
    /// </summary>
    internal static std.ax* jhc(std.ax* a, std.dq* _Cont)
    {
        *(int*)a = (int)_Cont;
        return a;
    }

    /// <summary>
    /// Performs the same store as the wrapper built at the end of
    /// XmlNodeListWrapper__getEnumerator, for memory the caller allocated.
    /// </summary>
    internal static ManagedXML.bnx* jhd(ManagedXML.bnx* a, ManagedXML.EnumeratorHolder* holder)
    {
        *(int*)a = (int)holder;
        return a;
    }

    internal static ManagedXML.XmlNodeWrapper* jhe(ManagedXML.bnx* a)
    {
        // Forwards to jie and returns its result.
        return jie(a);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecuritySafeCriticalAttribute()]
    internal static bny* jhf(bny* a)
    {
        // GCHandle.Alloc(null) creates a Normal handle with no target. Its IntPtr form is narrowed
        // to 32 bits and stored in the holder's first word, which jhg, jhh and jhi later turn back
        // into the handle.
        var handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)a = (int)handle.ToPointer();
        return a;
    }

    [System.Security.SecurityCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void jhg(bny* a)
    {
        // Converts the stored word back to a GCHandle, frees it, then zeroes the word. Converting
        // a zero word to a GCHandle throws InvalidOperationException, so the slot needs a new
        // allocation before any further use.
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        handle.Free();
        *(int*)a = 0;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCriticalAttribute()]
    internal static bny* jhh(bny* a, ManagedXML.ManagedXMLParser t)
    {
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        // Replaces the handle's target. The parser stays alive while the handle holds it, even
        // with no other managed reference.
        handle.Target = t;
        return a;
    }

    [System.Security.SecuritySafeCriticalAttribute()]
    internal static ManagedXML.ManagedXMLParser jhi(bny* a)
    {
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        // The cast throws InvalidCastException if the target is of another type, and returns null
        // if no target has been set yet.
        return (ManagedXML.ManagedXMLParser)handle.Target;
    }

    [System.Security.SecuritySafeCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static bnz* jhj(bnz* a)
    {
        // Performs the same empty-handle allocation as jhf, for enumerator holders.
        var handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)a = (int)handle.ToPointer();
        return a;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCriticalAttribute()]
    internal static void jhk(bnz* a)
    {
        // Frees the enumerator handle and zeroes the slot, with the same rule as jhg.
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        handle.Free();
        *(int*)a = 0;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCriticalAttribute()]
    internal static bnz* jhl(bnz* a, System.Collections.IEnumerator t)
    {
        // Sets the enumerator as the target. XmlNodeListWrapper__getEnumerator calls this right
        // after the holder's handle is created.
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        handle.Target = t;
        return a;
    }

    [System.Security.SecuritySafeCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static boa* jhm(boa* a)
    {
        // Performs the same empty-handle allocation, for node list holders.
        var handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)a = (int)handle.ToPointer();
        return a;
    }

    [System.Security.SecurityCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void jhn(boa* a)
    {
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        handle.Free();
        *(int*)a = 0;
    }

    [System.Security.SecurityCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static boa* jho(boa* a, System.Xml.XmlNodeList t)
    {
        // Attaches the XmlNodeList to a list holder's handle.
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        handle.Target = t;
        return a;
    }

    [System.Security.SecuritySafeCriticalAttribute()]
    internal static System.Xml.XmlNodeList jhp(boa* a)
    {
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        // XmlNodeListWrapper__getEnumerator uses this. If the target is still null, its
        // GetEnumerator call throws NullReferenceException.
        return (System.Xml.XmlNodeList)handle.Target;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecuritySafeCriticalAttribute()]
    internal static bob* jhq(bob* a)
    {
        // Performs the same empty-handle allocation for node handles. Callers pass the address at
        // offset 4 inside a NodeHolder.
        var handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)a = (int)handle.ToPointer();
        return a;
    }

    [System.Security.SecurityCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void jhr(bob* a)
    {
        // NodeHolder's destructors and XmlNodeWrapper__dtor use this to release the node handle.
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        handle.Free();
        *(int*)a = 0;
    }

    [System.Security.SecurityCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static bob* jhs(bob* a, System.Xml.XmlNode t)
    {
        // NodeHolder__setNode uses this to store the node as the handle target.
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        handle.Target = t;
        return a;
    }

    [System.Security.SecuritySafeCriticalAttribute()]
    internal static System.Xml.XmlNode jht(bob* a)
    {
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        return (System.Xml.XmlNode)handle.Target;
    }

    [System.Security.SecuritySafeCriticalAttribute()]
    internal static System.Xml.XmlNode jhu(bob* a)
    {
        // Reads the target with the same cast as jht.
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        return (System.Xml.XmlNode)handle.Target;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecuritySafeCriticalAttribute()]
    internal static boc* jhv(boc* a)
    {
        // Performs the same empty-handle allocation, for document holders.
        var handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)a = (int)handle.ToPointer();
        return a;
    }

    [System.Security.SecurityCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void jhw(boc* a)
    {
        // Frees the document handle and zeroes the slot. The document stays collectable as long as
        // no other reference holds it.
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        handle.Free();
        *(int*)a = 0;
    }

    [System.Security.SecurityCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static boc* jhx(boc* a, System.Xml.XmlDocument t)
    {
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        handle.Target = t;
        return a;
    }

    [System.Security.SecuritySafeCriticalAttribute()]
    internal static System.Xml.XmlDocument jhy(boc* a)
    {
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        // Returns the XmlDocument set by jhx, or null if no target has been set.
        return (System.Xml.XmlDocument)handle.Target;
    }

    internal static std.ax* jhz(std.ax* a)
    {
        return a;
    }

    internal static void jid(ManagedXML.bnx* a)
    {
        // Frees the enumerator handle and then the holder block allocated in
        // XmlNodeListWrapper__getEnumerator. A zero word makes this a no-op.
        var holder = (ManagedXML.EnumeratorHolder*)*(int*)a;
        if (holder != null) {
            jhk((bnz*)holder);
            delete(holder);
        }
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool jif(ManagedXML.bnx* a)
    {
        // Advances the enumerator behind the holder and returns MoveNext's result, marshalled as a
        // one-byte bool. False means no further node is available.
        return jio((bnz*)*(int*)a).MoveNext();
    }

    internal static std.ax* jig(std.ax* a, std.dq* _Cont)
    {
        *(int*)a = (int)_Cont;
        return a;
    }

    internal static std.dq* jii(std.dq* _Val)
    {
        // Returns _Val unchanged.
        return _Val;
    }

    /// <summary>
    /// Same flag rule: bit 0 of flags requests delete after the enumerator handle is freed.
    /// </summary>
    internal static void* EnumeratorHolder__scalarDeletingDestructor(ManagedXML.EnumeratorHolder* a, uint flags)
    {
        jhk((bnz*)a);
        if ((flags & 1u) != 0u) {
            delete(a);
        }
        return a;
    }

    internal static void EnumeratorHolder__dtor(ManagedXML.EnumeratorHolder* a)
    {
        jhk((bnz*)a);
    }

    [System.Security.SecuritySafeCriticalAttribute()]
    internal static System.Collections.IEnumerator jio(bnz* a)
    {
        // Applies the same cast rule as the other accessors: another target type throws
        // InvalidCastException, and an unset target returns null.
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(*(int*)a);
        return (System.Collections.IEnumerator)handle.Target;
    }

    internal static ushort mask16(uint oc)
    {
        // Keeps the low 16 bits of the value. For example, 0x1D11E becomes 0xD11E.
        return (ushort)oc;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool is_lead_surrogate(uint cp)
    {
        // Checks the range 0xD800..0xDBFF with one unsigned compare. Values below 55296 wrap to
        // large numbers: 0xD7FF gives 0xFFFFFFFF and fails, while 0xDBFF gives 1023 and passes.
        return cp - 55296u <= 1023u;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool is_trail_surrogate(uint cp)
    {
        // Uses the same trick for 0xDC00..0xDFFF: 0xDC00 gives 0 and passes, while 0xE000 gives
        // 1024 and fails.
        return cp - 56320u <= 1023u;
    }

    internal static std.ax* jiv(std.ax* a, sbyte* _Val)
    {
        // Passes a's first word and the byte that _Val points to on to gjb, then returns a so
        // calls can be chained. _Val is dereferenced, so it must not be null.
        gjb(*(int*)a, *_Val);
        return a;
    }

    internal static sbyte* jix(sbyte* _Arg)
    {
        return _Arg;
    }

    internal static void jkk()
    {
        // Hands jkl to _atexit_m in the same way jdh hands over jdi.
        _atexit_m((delegate*<void>)(&jkl));
    }

    internal static void jkm()
    {
        fyj();
        cvp = true;
    }

    internal static void jks()
    {
        // Stores the result of lwy in the static dri. jkt makes its own lwy call for dsv, so the
        // two fields come from separate calls.
        dri = lwy();
    }

    internal static void jkt()
    {
        dsv = lwy();
    }

    internal static void jku()
    {
        // Stores the result of lwz in the static dsa.
        dsa = lwz();
    }

    internal static Signal0* jkx(EulerApp* a)
    {
        // Reads the Signal0 pointer kept at byte offset 232 of the EulerApp object.
        return (Signal0*)*(int*)((nint)a + 232);
    }
}
