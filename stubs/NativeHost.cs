// Stand-in for the native simulator host that Module1's glue belongs to: the C++ simulator
// application (MFC main window, managers, VSCom link), the C++ standard library, boost, Win32 and the
// C runtime. The host program is not rebuilt. This file only declares what Module1 uses: each native
// type as its own opaque type (Module1's overloads differ only by them), the missing functions, whose
// bodies say they belong to the host, and Module1's missing static fields.
using System;

internal struct AFX_MSGMAP { }
namespace ATL
{
    internal struct IAtlStringMgr { }
}
namespace Active
{
    internal struct DocEventBoolAction { }
    internal struct Serializable { }
    internal struct bgh { }
    internal struct bgj { }
    internal struct bpe { }
    internal struct fq { }
    internal struct gc { }
    internal struct gk { }
}
namespace Aid
{
    internal struct Algorithm { }
}
namespace Bitlib
{
    internal struct AttributeManager { }
}
internal struct CWinApp { }
internal struct CWnd { }
internal struct ClientWarningManager
{
    internal enum prio_enum { }
    internal enum source_enum { }
    internal enum warning_enum { }
}
internal struct Connection { }
internal struct ConnectionThreadWrapper { }
internal struct CryptoAdapterWrapper { }
internal struct EulerApp { }
internal struct HICON__ { }
internal struct HWND__ { }
internal struct IUnifiedResponseSource { }
internal struct InlineStabManager { }
internal struct MainFrame { }
namespace ManagedXML
{
    internal struct DocumentHolder { }
    internal struct EnumeratorHolder { }
    internal struct Holder { }
    internal class ManagedXMLParser { }
    internal struct ManagedXmlParserWrapper { }
    internal struct NodeHolder { }
    internal struct NodeListHolder { }
    internal struct ParserHolder { }
    internal struct XmlDocumentWrapper { }
    internal struct XmlNodeListWrapper { }
    internal struct XmlNodeWrapper { }
    internal struct bnx { }
}
internal struct MasterManager { }
internal struct ModelManager { }
internal struct OptionsManager { }
internal struct PersonActionHandler { }
namespace SaveRestore
{
    internal struct PlaybackManager { }
    internal class PlaybackManagerRef
    {
        public static PlaybackManagerRef sGet() => throw Module1.Host();
        public void doLock() => throw Module1.Host();
        public void doUnlock() => throw Module1.Host();
        public bool isLocked() => throw Module1.Host();
        public void waitForUnlock() => throw Module1.Host();
        public void stopRecording() => throw Module1.Host();
        public void startRecording() => throw Module1.Host();
        public void resumeRecording() => throw Module1.Host();
        public bool isPerformingPlayback() => throw Module1.Host();
        public void setIsCapableOfRecording(bool capable) => throw Module1.Host();
    }
}
namespace Scripting
{
    internal struct ActionVariable { }
    internal struct TestVariable { }
}
internal struct Signal0 { }
namespace Simbox
{
    namespace ClientCpp
    {
        internal struct ScenarioInfo { }
    }
}
internal struct StatusManager
{
    internal enum StatusPriorityEnum { }
}
internal struct UDPHeartBeat { }
internal struct UnitTestManager { }
internal struct VSComManager { }
namespace VsComLibPort
{
    internal class ParameterControllerList { }
    internal class VsComConnection
    {
        public void CloseConnection() => throw Module1.Host();
    }
}
internal struct _SECURITY_ATTRIBUTES { }
internal struct alq { }
internal struct alr { }
internal struct bgk { }
internal struct bny { }
internal struct bnz { }
internal struct boa { }
internal struct bob { }
internal struct boc { }
namespace boost
{
    namespace detail
    {
        internal struct ny { }
        internal struct shared_count { }
        internal struct sp_any_pointer { }
    }
    internal struct el { }
    namespace filesystem
    {
        internal struct directory_entry { }
        internal struct directory_iterator { }
        internal struct file_status { }
        internal enum file_type { }
        internal struct path { }
    }
    internal struct ft { }
}
internal struct brj { }
internal struct brk { }
internal struct gd { }
namespace ggcl
{
    internal struct bgu { }
    namespace detail
    {
        internal struct bfc { }
        internal struct blc { }
    }
}
internal struct gl { }
namespace j
{
    internal struct VSComNotifyWindow { }
}
namespace std
{
    internal struct _Container_base0 { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal struct amk { }
    internal struct ax { }
    internal struct bev { }
    internal struct bew { }
    internal struct bex { }
    internal struct bey { }
    internal struct bfm { }
    internal struct bfn { }
    internal struct bfq { }
    internal struct bgv { }
    internal struct bgw { }
    internal struct bgz { }
    internal struct bha { }
    internal struct bhb { }
    internal struct bhm { }
    internal struct bhn { }
    internal struct bil { }
    internal struct biq { }
    internal struct bjn { }
    internal struct bjo { }
    internal struct bjr { }
    internal struct bld { }
    internal struct ble { }
    internal struct blj { }
    internal struct bln { }
    internal struct blo { }
    internal struct blp { }
    internal struct blq { }
    internal struct bpf { }
    internal struct bqs { }
    internal struct buo { }
    internal struct bup { }
    internal struct buq { }
    internal struct bur { }
    internal struct buu { }
    internal struct da { }
    internal struct dk { }
    internal struct dq { }
    internal struct dr { }
    namespace dt
    {
        internal struct _Sentry_base { }
        internal struct sentry { }
    }
    namespace dv
    {
        internal struct sentry { }
    }
    internal struct ed { }
    internal struct ej { }
    internal struct eo { }
    internal struct exception { }
    internal struct gu { }
    internal struct hb { }
    internal struct hy { }
    internal struct iq { }
    internal struct jd { }
    internal struct je { }
    internal struct jf { }
    internal struct jg { }
    internal struct jh { }
    internal struct kp { }
    internal struct kw { }
    internal struct lf { }
    internal struct lg { }
    internal struct ly { }
    internal struct mk { }
    internal struct my { }
    internal struct ni { }
    internal struct piecewise_construct_t { }
    internal struct tx { }
    internal struct uo { }
}
internal struct tm { }
namespace utf8
{
    internal struct invalid_utf16 { }
}
internal unsafe partial class Module1
{
    internal static Exception Host() => new NotSupportedException("part of the native simulator host, which is not rebuilt");

    internal static bool cvp;
    internal static void* dri, dsv, dzc, dza, efh, eff, emp, eni, epo, eql;
    internal static void* dsa, dyy, efd, ena, eqe;
    internal static SaveRestore.PlaybackManager* dsr;
    internal static UnitTestManager* dyt;
    internal static CWnd* eer;

    internal static void fpd(uint h) => throw Host();  // release Connection handle
    internal static void iyg(Scripting.ActionVariable* a, Scripting.ActionVariable* b) => throw Host();  // copy-construct Scripting.ActionVariable
    internal static void iyh(Scripting.TestVariable* a, Scripting.TestVariable* b) => throw Host();  // copy-construct Scripting.TestVariable
    internal static void iyk(Aid.Algorithm* a, Aid.Algorithm* b) => throw Host();  // copy-construct Aid.Algorithm
    internal static ManagedXML.XmlNodeWrapper* jie(ManagedXML.bnx* a) => throw Host();  // enumerator Current -> XmlNodeWrapper*
    internal static void jkn(Signal0* s) => throw Host();  // operation on the Signal0 at Active.Serializable+4
    internal static SaveRestore.PlaybackManager* jld(SaveRestore.PlaybackManager* m) => throw Host();  // construct SaveRestore.PlaybackManager (2872 bytes)
    internal static UnitTestManager* jpp(UnitTestManager* m) => throw Host();  // construct UnitTestManager (4432 bytes)
    internal static void jrx(Active.fq* s, int a, int* b, bool c) => throw Host();  // Active.fq operation, called (self, -1, &field+36, true)
    internal static void jsh(gd* s, double v) => throw Host();  // emit signal(double)
    internal static void jsk(bgk* s, Active.fq* v) => throw Host();  // emit signal(Active.fq*)
    internal static void jzk(ConnectionThreadWrapper* w) => throw Host();  // connection thread loop body
    internal static void jzy(int a, int b) => throw Host();  // VSCom notify handler
    internal static void kab(int a, int b) => throw Host();  // VSCom notify handler
    internal static void kae(int a) => throw Host();  // VSCom notify handler
    internal static void kag(int a) => throw Host();  // VSCom notify handler
    internal static void kah(int a, int b) => throw Host();  // VSCom notify handler
    internal static void kbn(VSComManager* m, std.eo* p) => throw Host();  // VSComManager::on params/values (real body)
    internal static void kbo(VSComManager* m) => throw Host();  // VSComManager::on response (real body)
    internal static object kcg(brk* h) => throw Host();  // gcroot target (null test)
    internal static VsComLibPort.VsComConnection kch(brk* h) => throw Host();  // gcroot target: managed object with CloseConnection()
    internal static alr* kci(alq* q, int prio) => throw Host();  // StatusManager: list for a priority
    internal static void ksn(Simbox.ClientCpp.ScenarioInfo* s) => throw Host();  // destroy one 152-byte Simbox.ClientCpp.ScenarioInfo
    internal static void mkk(int a) => throw Host();  // MainFrame +400 int handle op
    internal static void _atexit_m(delegate*<void> f) => throw Host();  // register at-exit destructor
    /// <summary>
    /// The C runtime's _endthread ends the calling thread. This stub throws NotSupportedException
    /// instead, which leaves the thread running and unwinds the caller.
    /// </summary>
    internal static void _endthread() => throw Host();
    /// <summary>
    /// The C runtime's _gmtime64_s and _localtime64_s fill the tm and return zero or an error code,
    /// and _time64 returns the current time. Here all three throw NotSupportedException from Host()
    /// instead of returning.
    /// </summary>
    internal static int _gmtime64_s(tm* t, long* time) => throw Host();
    internal static int _localtime64_s(tm* t, long* time) => throw Host();
    internal static long _time64(long* time) => throw Host();
    /// <summary>
    /// Operator new in the C++ runtime allocates the given number of bytes, and delete frees them.
    /// In this stub both throw, so no native memory is ever handed out or released through them.
    /// </summary>
    internal static void* @new(uint size) => throw Host();  // operator new
    internal static void delete(void* p) => throw Host();
    /// <summary>
    /// Standard C++ placement delete does nothing, but this stub throws NotSupportedException like
    /// every other member here.
    /// </summary>
    internal static void delete(void* p, void* q) => throw Host();  // placement delete: no-op
    internal static void fyj() => throw Host();  // module init step before cvp=true
    internal static void lxf() => throw Host();  // throws length_error (vector/tree too long)
    internal static void lxg(std.exception* e) => throw Host();
    internal static sbyte* mqs(sbyte* s, sbyte* sub) => throw Host();  // strstr
    internal static void kye() => throw Host();
    internal static void lar() => throw Host();
    internal static void leg() => throw Host();
    internal static void jdi() => throw Host();
    internal static void jff() => throw Host();
    internal static void jkl() => throw Host();
    internal static void* lwy() => throw Host();  // static category ref A
    internal static void* lwz() => throw Host();  // static category ref B
    /// <summary>
    /// Win32 CopyFileA, CreateDirectoryA and DeleteFileA report failure by returning zero, while
    /// Sleep, FindWindowA, MessageBoxA, PostMessageA and UpdateWindow carry out their call. Every
    /// one of these stubs throws NotSupportedException instead, so a caller's check for a zero
    /// result is never reached.
    /// </summary>
    internal static int CopyFileA(sbyte* from, sbyte* to, int failIfExists) => throw Host();
    internal static int CreateDirectoryA(sbyte* path, _SECURITY_ATTRIBUTES* sa) => throw Host();
    internal static int DeleteFileA(sbyte* path) => throw Host();
    internal static HWND__* FindWindowA(sbyte* cls, sbyte* name) => throw Host();
    internal static HICON__* LoadCursorA(void* inst, sbyte* name) => throw Host();
    internal static HICON__* LoadIconW(void* inst, sbyte* name) => throw Host();
    internal static int MessageBoxA(HWND__* h, sbyte* text, sbyte* caption, uint type) => throw Host();
    internal static int PostMessageA(int hwnd, uint msg, uint w, int l) => throw Host();
    internal static void Sleep(uint ms) => throw Host();
    internal static int UpdateWindow(HWND__* h) => throw Host();
    /// <summary>
    /// MFC's AfxFindResourceHandle returns the module handle that holds the named resource, and
    /// AfxGetStringManager returns the string manager. Both throw here instead of returning a
    /// value.
    /// </summary>
    internal static void* AfxFindResourceHandle(sbyte* name, sbyte* type) => throw Host();
    internal static ATL.IAtlStringMgr* AfxGetStringManager() => throw Host();
    internal static AFX_MSGMAP* jzx() => throw Host();  // base-class message map
    internal static CWnd* lzk(HWND__* h) => throw Host();  // CWnd::FromHandle-like: HWND -> CWnd*
    internal static bool fcj(std.ed* l, std.ed* r) => throw Host();
    internal static void fjm(std.ed* s, char* p) => throw Host();
    internal static std.ed* fjp(std.ed* s, char* p, uint n) => throw Host();  // wstring assign(ptr,len)
    internal static void fli(std.ed* s, bool b, int n) => throw Host();
    internal static void fly(std.dq* s, sbyte* p, uint n) => throw Host();  // string assign(ptr,len)
    internal static void gjb(int a, sbyte c) => throw Host();
    internal static std.ed* gjx(std.eo* map, std.ed* key) => throw Host();
    internal static std.ed* gne(std.ed* s, char* p, uint n) => throw Host();  // wstring assign(ptr,len)
    internal static std.ed* gne(std.ed* s, std.ed* r, uint off, uint n) => throw Host();  // wstring assign(str,off,count)
    internal static uint ipw(std.dq* s, sbyte* p, uint off, uint n) => throw Host();  // string find(ptr,off,count)
    internal static void iqi(std.bfm* a) => throw Host();
    internal static void iqo(std.bfn* a) => throw Host();
    internal static void ivg(std.bgz* a) => throw Host();
    internal static void iyn(std.bfm* a, std.bfm* b) => throw Host();
    internal static void iyp(std.bgz* a, std.bgz* b) => throw Host();
    internal static ggcl.bgu* jar(ggcl.bgu* f, ggcl.bgu* l, ggcl.bgu* d, std.bgw* al, std._Nonscalar_ptr_iterator_tag t) => throw Host();
    internal static std.bgz* jas(std.bgz* f, std.bgz* l, std.bgz* d, std.bhb* al, std._Nonscalar_ptr_iterator_tag t) => throw Host();
    internal static ggcl.detail.blc* jat(ggcl.detail.blc* f, ggcl.detail.blc* l, ggcl.detail.blc* d, std.ble* al, std._Nonscalar_ptr_iterator_tag t) => throw Host();
    internal static Aid.Algorithm* jau(Aid.Algorithm* f, Aid.Algorithm* l, Aid.Algorithm* d, std.bhn* al, std._Nonscalar_ptr_iterator_tag t) => throw Host();
    internal static void jsm(std.gu* a) => throw Host();
    internal static void jtb(std.hb* a) => throw Host();
    internal static void jtq(std.kp* a) => throw Host();
    internal static std.je* jtu(std.hb* t, int* key) => throw Host();
    internal static std.je* juu(std.lf* t) => throw Host();
    internal static std.je* jvt(std.my* t, std.piecewise_construct_t* pc, std.mk* k, std.dr* v) => throw Host();
    internal static void jvu(std.hb* t, std.kw* r, std.da where, std.hy* v, std.je* n) => throw Host();
    internal static void jwf(std.kp* a) => throw Host();
    internal static bool jwq(double* v, std.dq* r) => throw Host();
    internal static void jxe(std.ly* al, std.hy* p, std.piecewise_construct_t* pc, std.mk* k, std.dr* v) => throw Host();
    internal static void jye(std.dt._Sentry_base* s) => throw Host();
    internal static Simbox.ClientCpp.ScenarioInfo* kvu(Simbox.ClientCpp.ScenarioInfo* f, Simbox.ClientCpp.ScenarioInfo* l, Simbox.ClientCpp.ScenarioInfo* d, std.bur* al, int z, std._Nonscalar_ptr_iterator_tag t) => throw Host();
    internal static void kwh(std.uo* a) => throw Host();
    internal static void les(sbyte* from, int end, std.ed* to, std.ej* cvt) => throw Host();  // codecvt convert (char* range -> wstring)
    internal static void lwh(std._Container_base0* c) => throw Host();
    internal static void lyy(std._Container_base0* a, std._Container_base0* b) => throw Host();
    internal static void mdz(std.iq* a) => throw Host();
    internal static void mqc(std.ed* l, std.ed* r) => throw Host();  // wstring assign/copy
    internal static std.je* mqt(std.hb* t, int* key) => throw Host();
    internal static void ety(uint h) => throw Host();  // release shared state (directory_iterator)
    internal static bool jxc(boost.detail.ny* s, double v) => throw Host();
    internal static int jys(boost.filesystem.path* a, boost.filesystem.path* b) => throw Host();
    internal static void mne(boost.filesystem.directory_entry* e, boost.filesystem.file_status* s, int ec) => throw Host();
    internal static bool mni(boost.filesystem.path* p, int ec) => throw Host();
    internal static void mnj(boost.filesystem.directory_iterator* i, int ec) => throw Host();
    internal static void mnk(boost.filesystem.path* a, boost.filesystem.path* b, int ec) => throw Host();
}
