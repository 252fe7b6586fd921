/*
 * Provides raw-memory helpers for a growable array (std.buo) of 152-byte
 * Simbox.ClientCpp.ScenarioInfo records. The array's first three 32-bit words hold the start of
 * the array, the end of the used elements and the end of the allocation, and the move, clear, size
 * and growth helpers all read or reset those three words. Cleanup walks a range in 152-byte steps
 * and calls ksn on each record before delete frees the block. A second group turns native narrow
 * and wide strings into managed strings for the NetDataLib.ClientWarningManager singleton. The
 * rest wraps time and file calls, registers exit callbacks, fills static fields and works on
 * fields of boost.filesystem path, status and iterator objects.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
  /// <summary>
  /// Moves _Right into vector. vector's three words are zeroed, lyy is called on the pair, and then
  /// _Right's start, used-end and capacity-end words are copied across. _Right is zeroed last, so
  /// only vector refers to the block, and ktw on _Right later sees a zero start and does nothing.
  /// </summary>
  internal static unsafe std.buo* kto(std.buo *vector, std.buo *_Right)
  {
    *(int*)vector = 0;
    *(int*)((nint)vector + 4) = 0;
    *(int*)((nint)vector + 8) = 0;
    lyy((std._Container_base0*)vector, (std._Container_base0*)_Right);
    *(int*)vector = *(int*)_Right;
    *(int*)((nint)vector + 4) = *(int*)((nint)_Right + 4);
    *(int*)((nint)vector + 8) = *(int*)((nint)_Right + 8);
    *(int*)_Right = 0;
    *(int*)((nint)_Right + 4) = 0;
    *(int*)((nint)_Right + 8) = 0;
    return vector;
  }

  internal static unsafe void ktp(std.buo *vector)
  {
    ktw(vector);
  }

  /// <summary>
  /// Empties the array but keeps its allocation. ksn runs on every used record, and then used-end
  /// is set back to start. As a result kuc returns 0 afterwards while kuk is unchanged.
  /// </summary>
  internal static unsafe void ktr(std.buo *vector)
  {
    lwh((std._Container_base0*)vector);
    ktt(vector, (Simbox.ClientCpp.ScenarioInfo*)(*(int*)vector), (Simbox.ClientCpp.ScenarioInfo*)(*(int*)((nint)vector + 4)));
    *(int*)((nint)vector + 4) = *(int*)vector;
  }

  /// <summary>
  /// Works like kto, except that vector is not zeroed first and nothing is returned. vector's old
  /// words are overwritten directly, so any block it owned has to be released before this call.
  /// </summary>
  internal static unsafe void kts(std.buo *vector, std.buo *_Right, std.dk tag)
  {
    lyy((std._Container_base0 *)vector, (std._Container_base0 *)_Right);
    *(int*)vector = *(int*)_Right;
    *(int*)((nint)vector + 4) = *(int*)((nint)_Right + 4);
    *(int*)((nint)vector + 8) = *(int*)((nint)_Right + 8);
    *(int*)_Right = 0;
    *(int*)((nint)_Right + 4) = 0;
    *(int*)((nint)_Right + 8) = 0;
  }

  /// <summary>
  /// Calls ksn on each record in [_First, _Last), advancing 152 bytes at a time. The inequality
  /// test before the do-while makes an empty range do nothing. _Last must lie a whole number of
  /// 152-byte steps past _First, or the loop never meets it.
  /// </summary>
  internal static unsafe void ktt(std.buo *vector, Simbox.ClientCpp.ScenarioInfo *_First, Simbox.ClientCpp.ScenarioInfo *_Last)
  {
    Simbox.ClientCpp.ScenarioInfo* current = _First;
    if (_First != _Last)
    {
      do
      {
        ksn(current);
        current = (Simbox.ClientCpp.ScenarioInfo*)((nint)current + 152);
      }
      while (current != _Last);
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ktu(std.buo *vector, Simbox.ClientCpp.ScenarioInfo *_Ptr)
  {
    // True only when the word at offset 0 is at most _Ptr and _Ptr is below the used-end word,
    // which means _Ptr falls inside the used records. The comparison is unsigned.
    return !((nuint)(nint)_Ptr >= (uint)(*(int*)((nint)vector + 4))) && !((uint)(*(int*)vector) > (nuint)(nint)_Ptr);
  }

  internal static unsafe void ktw(std.buo *vector)
  {
    // A zero start word marks a fresh or moved-from array, so the whole release is skipped.
    if (*(int*)vector != 0)
    {
      lwh((std._Container_base0*)vector);
      // Records are cleaned with ksn before delete frees their block, because after the delete
      // they can no longer be reached.
      ktt(vector, (Simbox.ClientCpp.ScenarioInfo*)(*(int*)vector), (Simbox.ClientCpp.ScenarioInfo*)(*(int*)((nint)vector + 4)));
      delete((void*)(*(int*)vector));
      *(int*)vector = 0;
      *(int*)((nint)vector + 4) = 0;
      *(int*)((nint)vector + 8) = 0;
    }
  }

  internal static unsafe void ktx(std.buo *vector, Simbox.ClientCpp.ScenarioInfo *_Arg0, Simbox.ClientCpp.ScenarioInfo *_Arg1)
  {
  }

  internal static unsafe std.bup* kty(std.bup *allocator)
  {
    return allocator;
  }

  internal static unsafe std.buq* ktz(std.buq *allocator, std.bup *_Param0)
  {
    *(int*)allocator = 0;
    *(int*)((nint)allocator + 4) = 0;
    *(int*)((nint)allocator + 8) = 0;
    return allocator;
  }

  internal static unsafe std.bur* kua(std.buq *owner, std.bur *result)
  {
    return result;
  }

  /// <summary>
  /// Spare room, as (capacity end − used end) / 152. For example, with start S, used end S+304 and
  /// capacity end S+760, kub gives 3, kuc gives 2 and kuk gives 5.
  /// </summary>
  internal static unsafe uint kub(std.buo *vector)
  {
    return (uint)((*(int*)((nint)vector + 8) - *(int*)((nint)vector + 4)) / 152);
  }

  internal static unsafe uint kuc(std.buo *vector)
  {
    return (uint)((*(int*)((nint)vector + 4) - *(int*)vector) / 152);
  }

  /// <summary>
  /// Returns the same fixed limit that kue uses to cap growth.
  /// </summary>
  internal static unsafe uint kud(std.buo *vector)
  {
    return 28256363;
  }

  /// <summary>
  /// Picks a new capacity: the current capacity plus half of it, or _Count if that is larger. For
  /// example, capacity 10 gives half 5 and grown 15; a _Count of 12 returns 15, and a _Count of 20
  /// returns 20.
  /// </summary>
  internal static unsafe uint kue(std.buo *vector, uint _Count)
  {
    uint capacity = (uint)((*(int*)((nint)vector + 8) - *(int*)vector) / 152);
    uint grown;
    uint half = capacity >> 1;
    // If adding half would pass the fixed limit, grown becomes 0, so the comparison below returns
    // _Count unchanged.
    if (28256363 - half < capacity)
      grown = 0;
    else
      grown = half + capacity;
    if (grown >= _Count)
      return grown;
    else
      return _Count;
  }

  internal static unsafe std.bur* kuh(std.bur *allocator)
  {
    return allocator;
  }

  /// <summary>
  /// Frees the block with delete. The element count passed in is not used to size the release.
  /// </summary>
  internal static unsafe void kui(std.bur *_Param0, Simbox.ClientCpp.ScenarioInfo *_Ptr, uint _Param2)
  {
    delete(_Ptr);
  }

  /// <summary>
  /// Zeroes three words, which leaves an empty start/used/capacity layout.
  /// </summary>
  internal static unsafe std.buu* kuj(std.buu *_Param0)
  {
    *(int*)_Param0 = 0;
    *(int*)((nint)_Param0 + 4) = 0;
    *(int*)((nint)_Param0 + 8) = 0;
    return _Param0;
  }

  internal static unsafe uint kuk(std.buo *vector)
  {
    return (uint)((*(int*)((nint)vector + 8) - *(int*)vector) / 152);
  }

  internal static unsafe void kul(std.bup *_Param0, Simbox.ClientCpp.ScenarioInfo *_Ptr, uint _Param2)
  {
    delete(_Ptr);
  }

  internal static unsafe uint kun(std.bur *_Param0)
  {
    return 28256363;
  }

  internal static unsafe uint kup(std.bup *_Param0)
  {
    return 28256363;
  }

  internal static unsafe uint kuq(std.bup *_Param0)
  {
    return 28256363;
  }

  internal static unsafe std.buo* kuu(std.buo *_Arg0)
  {
    return _Arg0;
  }

  internal static unsafe Simbox.ClientCpp.ScenarioInfo* kuv(Simbox.ClientCpp.ScenarioInfo *_Arg0)
  {
    return _Arg0;
  }

  /// <summary>
  /// Runs ksn over [_First, _Last) in 152-byte steps, the same walk that ktt performs.
  /// </summary>
  internal static unsafe void kuy(Simbox.ClientCpp.ScenarioInfo *_First, Simbox.ClientCpp.ScenarioInfo *_Last, std.bur *_Al)
  {
    Simbox.ClientCpp.ScenarioInfo* i = _First;
    if (_First != _Last)
    {
      do
      {
        ksn(i);
        i = (Simbox.ClientCpp.ScenarioInfo*)((nint)i + 152);
      }
      while (i != _Last);
    }
  }

  internal static unsafe Simbox.ClientCpp.ScenarioInfo* kvg(Simbox.ClientCpp.ScenarioInfo *_Arg0)
  {
    return _Arg0;
  }

  internal static unsafe Simbox.ClientCpp.ScenarioInfo* kvi(Simbox.ClientCpp.ScenarioInfo *_Arg0)
  {
    return _Arg0;
  }

  internal static unsafe std._Nonscalar_ptr_iterator_tag kvk(Simbox.ClientCpp.ScenarioInfo *first, Simbox.ClientCpp.ScenarioInfo *last)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  /// <summary>
  /// This tagged overload advances _First itself instead of a copy. An empty range still does
  /// nothing.
  /// </summary>
  internal static unsafe void kuy(Simbox.ClientCpp.ScenarioInfo *_First, Simbox.ClientCpp.ScenarioInfo *_Last, std.bur *_Al, std._Nonscalar_ptr_iterator_tag _Param_3)
  {
    if (_First != _Last)
    {
      do
      {
        ksn(_First);
        _First = (Simbox.ClientCpp.ScenarioInfo*)((nint)_First + 152);
      }
      while (_First != _Last);
    }
  }

  /// <summary>
  /// Forwards to kvu with 0 and a default tag. kvq below forwards the same way.
  /// </summary>
  internal static unsafe Simbox.ClientCpp.ScenarioInfo* kvl(Simbox.ClientCpp.ScenarioInfo *_First, Simbox.ClientCpp.ScenarioInfo *_Last, Simbox.ClientCpp.ScenarioInfo *_Dest, std.bur *_Al)
  {
    return kvu(_First, _Last, _Dest, _Al, 0, default(std._Nonscalar_ptr_iterator_tag));
  }

  internal static unsafe void kvo(std.bur *allocator, Simbox.ClientCpp.ScenarioInfo *_Ptr)
  {
    ksn(_Ptr);
  }

  internal static unsafe Simbox.ClientCpp.ScenarioInfo* kvp(Simbox.ClientCpp.ScenarioInfo *_Src)
  {
    return _Src;
  }

  internal static unsafe Simbox.ClientCpp.ScenarioInfo* kvq(Simbox.ClientCpp.ScenarioInfo *_First, Simbox.ClientCpp.ScenarioInfo *_Last, Simbox.ClientCpp.ScenarioInfo *_Dest, std.bur *_Al)
  {
    return kvu(_First, _Last, _Dest, _Al, 0, default(std._Nonscalar_ptr_iterator_tag));
  }

  /// <summary>
  /// Stores _Src as a 32-bit value in the first word of _Dest. Throughout this file, pointers are
  /// held as 32-bit ints.
  /// </summary>
  internal static unsafe Simbox.ClientCpp.ScenarioInfo** kvr(Simbox.ClientCpp.ScenarioInfo **_Dest, Simbox.ClientCpp.ScenarioInfo *_Src)
  {
    *(int*)_Dest = (int)_Src;
    return _Dest;
  }

  internal static unsafe void kvs(std.bup *_Param0, Simbox.ClientCpp.ScenarioInfo *_Ptr)
  {
    ksn(_Ptr);
  }

  /// <summary>
  /// Returns a null pointer whatever it is given.
  /// </summary>
  internal static unsafe Simbox.ClientCpp.ScenarioInfo* kvt(Simbox.ClientCpp.ScenarioInfo *_Param0)
  {
    return (Simbox.ClientCpp.ScenarioInfo*)0;
  }

  internal static unsafe void kvv(std.bup *_Param0, Simbox.ClientCpp.ScenarioInfo *_Ptr)
  {
    ksn(_Ptr);
  }

  /// <summary>
  /// Runs ksn, then calls delete only when bit 0 of flags is set. So flags 1 frees the record and
  /// flags 0 only cleans it. The same address is returned in both cases, and after a delete it must
  /// not be dereferenced.
  /// </summary>
  internal static unsafe void* kvx(Simbox.ClientCpp.ScenarioInfo *scenario, uint flags)
  {
    ksn(scenario);
    if ((flags & 1) != 0)
      delete(scenario);
    return scenario;
  }

  internal static unsafe Simbox.ClientCpp.ScenarioInfo* kvy(Simbox.ClientCpp.ScenarioInfo *_Arg0)
  {
    return _Arg0;
  }

  internal static unsafe CryptoAdapterWrapper *kwb(CryptoAdapterWrapper *wrapper)
  {
    return wrapper;
  }

  /// <summary>
  /// Works on the member that sits at offset 96 of owner, calling kwh and then mdz on it in that
  /// order.
  /// </summary>
  internal static unsafe void kwj(std.uo *owner)
  {
    std.uo* member = (std.uo*)((nint)owner + 96);
    kwh(member);
    mdz((std.iq*)member);
  }

  /// <summary>
  /// Registers kye to run at process exit through _atexit_m. laq and lef below do the same for lar
  /// and leg.
  /// </summary>
  internal static unsafe void kyd()
  {
    _atexit_m((delegate*<void>)(&kye));
  }

  /// <summary>
  /// Calls fyj first and only then sets cvp. las and leh repeat this sequence.
  /// </summary>
  internal static unsafe void kyf()
  {
    fyj();
    cvp = true;
  }

  /// <summary>
  /// The native text is read up to its terminating zero and copied into a managed string before it
  /// is forwarded.
  /// </summary>
  internal static unsafe void ClientWarningManager__reportError(ClientWarningManager *manager, sbyte *aMsg)
  {
    NetDataLib.ClientWarningManager.@get().reportError(new string(aMsg));
  }

  /// <summary>
  /// The word at offset 20 is the capacity. At 16 or more the characters sit on the heap, and their
  /// address is stored at offset 0. Below 16 they are stored inline, starting at offset 0.
  /// </summary>
  internal static unsafe void ClientWarningManager__reportError(ClientWarningManager *manager, std.dq *aMsg)
  {
    sbyte* text;
    if (16 <= (uint)(*(int*)((nint)aMsg + 20)))
      text = (sbyte*)(*(int*)aMsg);
    else
      text = (sbyte*)aMsg;
    NetDataLib.ClientWarningManager.@get().reportError(new string(text));
  }

  /// <summary>
  /// This is the wide-character form, so the inline threshold is 8 instead of 16. At capacity 8 or
  /// more the text is reached through the pointer at offset 0.
  /// </summary>
  internal static unsafe void ClientWarningManager__reportError(ClientWarningManager *manager, std.ed *aMsg)
  {
    char* text;
    if (8 <= (uint)(*(int*)((nint)aMsg + 20)))
      text = (char*)(*(int*)aMsg);
    else
      text = (char*)aMsg;
    NetDataLib.ClientWarningManager.@get().reportError(new string(text));
  }

  /// <summary>
  /// pPrivateData is stored in the native manager's word at offset 4 before the managed singleton
  /// is initialized.
  /// </summary>
  internal static unsafe void ClientWarningManager__initialize(ClientWarningManager *manager, [MarshalAs(UnmanagedType.U1)] bool bIsServer, void *pPrivateData)
  {
    *(int*)((nint)manager + 4) = (int)pPrivateData;
    NetDataLib.ClientWarningManager.@get().initialize(bIsServer);
  }

  internal static unsafe void ClientWarningManager__reportTrace(ClientWarningManager *manager, sbyte *aMsg)
  {
    NetDataLib.ClientWarningManager.@get().reportTrace(new string(aMsg));
  }

  internal static unsafe void ClientWarningManager__reportTrace(ClientWarningManager *manager, std.dq *aMsg)
  {
    sbyte* text;
    if (16 <= (uint)(*(int*)((nint)aMsg + 20)))
      text = (sbyte*)(*(int*)aMsg);
    else
      text = (sbyte*)aMsg;
    NetDataLib.ClientWarningManager.@get().reportTrace(new string(text));
  }

  internal static unsafe void ClientWarningManager__reportTrace(ClientWarningManager *manager, std.ed *aMsg)
  {
    char* text;
    if (8 <= (uint)(*(int*)((nint)aMsg + 20)))
      text = (char*)(*(int*)aMsg);
    else
      text = (char*)aMsg;
    NetDataLib.ClientWarningManager.@get().reportTrace(new string(text));
  }

  internal static unsafe void ClientWarningManager__reportException(ClientWarningManager *manager, sbyte *aMsg)
  {
    NetDataLib.ClientWarningManager.@get().reportException(new string(aMsg));
  }

  internal static unsafe void ClientWarningManager__reportWarning(ClientWarningManager *manager, ClientWarningManager.warning_enum aWarningId, std.dq *aMsg)
  {
    sbyte* text;
    if (16 <= (uint)(*(int*)((nint)aMsg + 20)))
      text = (sbyte*)(*(int*)aMsg);
    else
      text = (sbyte*)aMsg;
    NetDataLib.ClientWarningManager.@get().reportWarning(aWarningId, new string(text));
  }

  internal static unsafe void ClientWarningManager__reportWarning(ClientWarningManager *manager, ClientWarningManager.warning_enum aWarningId, std.ed *msg)
  {
    char* text;
    if (8 <= (uint)(*(int*)((nint)msg + 20)))
      text = (char*)(*(int*)msg);
    else
      text = (char*)msg;
    NetDataLib.ClientWarningManager.@get().reportWarning(aWarningId, new string(text));
  }

  /// <summary>
  /// Each of the four C strings is copied into a managed string. These are passed along with the
  /// warning id and the priority.
  /// </summary>
  internal static unsafe void ClientWarningManager__reportWarning(ClientWarningManager *manager, ClientWarningManager.warning_enum aWarningId, sbyte *aParameters, sbyte *aTargetSite, sbyte *aStackTrace, sbyte *aDestination, ClientWarningManager.source_enum aSource, ClientWarningManager.prio_enum aPrio)
  {
    NetDataLib.ClientWarningManager.@get().reportWarning(aWarningId, new string(aParameters), new string(aTargetSite), new string(aStackTrace), new string(aDestination), aPrio);
  }

  internal static unsafe void ClientWarningManager__reportThreadedWarning(ClientWarningManager *manager, ClientWarningManager.warning_enum aWarningId, sbyte *aParameters, sbyte *aTargetSite, sbyte *aStackTrace, sbyte *aDestination, ClientWarningManager.source_enum aSource, ClientWarningManager.prio_enum aPrio)
  {
    NetDataLib.ClientWarningManager.@get().reportThreadedWarning(aWarningId, new string(aParameters), new string(aTargetSite), new string(aStackTrace), new string(aDestination), aPrio);
  }

  internal static unsafe void ClientWarningManager__reportWarning(ClientWarningManager *manager, ClientWarningManager.warning_enum aWarningId, sbyte *aParameters, sbyte *aTargetSite, sbyte *aStackTrace, sbyte *aDestination)
  {
    NetDataLib.ClientWarningManager.@get().reportWarning(aWarningId, new string(aParameters), new string(aTargetSite), new string(aStackTrace), new string(aDestination));
  }

  /// <summary>
  /// Forwards to the 64-bit CRT variant. The result is zero on success. localtime_s and time below
  /// do the same.
  /// </summary>
  internal static unsafe int gmtime_s(tm *_Tm, long *_Time)
  {
    return _gmtime64_s(_Tm, _Time);
  }

  internal static unsafe int localtime_s(tm *_Tm, long *_Time)
  {
    return _localtime64_s(_Tm, _Time);
  }

  internal static unsafe long time(long *_Time)
  {
    return _time64(_Time);
  }

  internal static unsafe void laq()
  {
    _atexit_m((delegate*<void>)(&lar));
  }

  internal static unsafe void las()
  {
    fyj();
    cvp = true;
  }

  internal static unsafe void lat()
  {
    emp = lwy();
  }

  internal static unsafe void lau()
  {
    eni = lwy();
  }

  internal static unsafe void lav()
  {
    ena = lwz();
  }

  /// <summary>
  /// A value of 0 leaves the stored offset unchanged. Any other value stores value minus the
  /// current time at offset 6056. For example, a value of 1000 with a current time of 900 stores
  /// 100.
  /// </summary>
  internal static unsafe void MasterManager__setTimeOffset(MasterManager *manager, int value)
  {
    if (value != 0)
      *(long*)((nint)manager + 6056) = value - _time64(null);
  }

  /// <summary>
  /// Calls the ANSI Win32 function, which returns nonzero on success. DeleteFile and CopyFile
  /// follow the same pattern.
  /// </summary>
  internal static unsafe int CreateDirectory(sbyte *lpPathName, _SECURITY_ATTRIBUTES *lpSecurityAttributes)
  {
    return CreateDirectoryA(lpPathName, lpSecurityAttributes);
  }

  internal static unsafe int DeleteFile(sbyte *lpFileName)
  {
    return DeleteFileA(lpFileName);
  }

  internal static unsafe int CopyFile(sbyte *lpExistingFileName, sbyte *lpNewFileName, int bFailIfExists)
  {
    return CopyFileA(lpExistingFileName, lpNewFileName, bFailIfExists);
  }

  internal static unsafe void lef()
  {
    _atexit_m((delegate*<void>)(&leg));
  }

  internal static unsafe void leh()
  {
    fyj();
    cvp = true;
  }

  /// <summary>
  /// Returns the larger of x and y. When they are equal it returns y, which has the same value.
  /// </summary>
  internal static uint lei(uint x, uint y) => x > y ? x : y;

  internal static unsafe boost.detail.shared_count* eue(boost.detail.shared_count *count)
  {
    *(int*)count = 0;
    return count;
  }

  /// <summary>
  /// Swaps only the first word of the two counts. No reference counts are changed.
  /// </summary>
  internal static unsafe void len(boost.detail.shared_count *count, boost.detail.shared_count *r)
  {
    var tmp = *(int*)r;
    *(int*)r = *(int*)count;
    *(int*)count = tmp;
  }

  internal static void leo(boost.detail.sp_any_pointer first, boost.detail.sp_any_pointer second, boost.detail.sp_any_pointer third)
  {
  }

  /// <summary>
  /// Caches the results of lwy in static fields. lav and ler do the same with lwz.
  /// </summary>
  internal static unsafe void lep()
  {
    epo = lwy();
  }

  internal static unsafe void leq()
  {
    eql = lwy();
  }

  internal static unsafe void ler()
  {
    eqe = lwz();
  }

  /// <summary>
  /// Forwards to the four-argument overload with 0 as the extra argument.
  /// </summary>
  internal static unsafe void les(sbyte *from, std.ed *to, std.ej *cvt)
  {
    les(from, 0, to, cvt);
  }

  /// <summary>
  /// Zeroes the words at offsets 16 and 20, then passes the object to fli as a std.ed.
  /// </summary>
  internal static unsafe boost.filesystem.path* evp(boost.filesystem.path *path)
  {
    *(int*)((nint)path + 16) = 0;
    *(int*)((nint)path + 20) = 0;
    fli((std.ed*)path, false, 0);
    return path;
  }

  internal static unsafe boost.filesystem.path* leu(boost.filesystem.path *path, boost.filesystem.path *p)
  {
    mqc((std.ed*)path, (std.ed*)p);
    return path;
  }

  /// <summary>
  /// Equal when jys returns 0. lew below reports lhs before rhs when jys is negative.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool jyt(boost.filesystem.path *lhs, boost.filesystem.path *rhs) => jys(lhs, rhs) == 0;

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool lew(boost.filesystem.path *lhs, boost.filesystem.path *rhs) => jys(lhs, rhs) < 0;

  /// <summary>
  /// Sets the first word to 0 and the word at offset 4 to 65535.
  /// </summary>
  internal static unsafe boost.filesystem.file_status* lex(boost.filesystem.file_status *status)
  {
    *(int*)status = 0;
    *(int*)((nint)status + 4) = 65535;
    return status;
  }

  /// <summary>
  /// The file type is read directly from the first word of the status.
  /// </summary>
  internal static unsafe boost.filesystem.file_type ley(boost.filesystem.file_status *status) => (boost.filesystem.file_type)(*(int*)status);

  /// <summary>
  /// Passes 0 as the last argument to mni. lfc does the same with mnk.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool lfb(boost.filesystem.path *p) => mni(p, 0);

  internal static unsafe void lfc(boost.filesystem.path *old_p, boost.filesystem.path *new_p)
  {
    mnk(old_p, new_p, 0);
  }

  /// <summary>
  /// The entry's path is at offset 0, so the entry pointer is simply reinterpreted as a path
  /// pointer.
  /// </summary>
  internal static unsafe boost.filesystem.path* lfe(boost.filesystem.directory_entry *entry) => (boost.filesystem.path*)entry;

  internal static unsafe boost.filesystem.file_status* lff(boost.filesystem.directory_entry *entry, boost.filesystem.file_status *status)
  {
    mne(entry, status, 0);
    return status;
  }

  internal static unsafe void lfi(boost.filesystem.directory_entry *entry)
  {
    fli((std.ed*)entry, true, 0);
  }

  internal static unsafe boost.filesystem.directory_iterator* ewb(boost.filesystem.directory_iterator *iterator)
  {
    *(int*)iterator = 0;
    *(int*)((nint)iterator + 4) = 0;
    return iterator;
  }

  /// <summary>
  /// The word at offset 4 is passed to ety only when it is nonzero, so a zeroed iterator (see ewb)
  /// is skipped.
  /// </summary>
  internal static unsafe void lfj(boost.filesystem.directory_iterator *iterator)
  {
    var handle = *(uint *)((nint)iterator + 4);
    if (handle != 0)
    {
      ety(handle);
    }
  }

  /// <summary>
  /// The current entry is the object that the first word points to.
  /// </summary>
  internal static unsafe boost.filesystem.directory_entry* lfk(boost.filesystem.directory_iterator *iterator) => (boost.filesystem.directory_entry*)(*(int*)iterator);

  internal static unsafe void lfl(boost.filesystem.directory_iterator *iterator)
  {
    mnj(iterator, 0);
  }

  /// <summary>
  /// Compares only the first words, so two iterators whose first words are both 0 are equal.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool lfm(boost.filesystem.directory_iterator *iterator, boost.filesystem.directory_iterator *rhs) => *(int*)iterator == *(int*)rhs;

  /// <summary>
  /// Finds the text and length of _Right using the capacity-at-20 rule, with the length read from
  /// offset 16. It then calls the overload that takes a pointer and length.
  /// </summary>
  internal static unsafe uint ipw(std.dq *text, std.dq *_Right, uint _Off)
  {
    sbyte* rightText;
    uint rightLength = (uint)(*(int*)((nint)_Right + 16));
    if (16 <= (uint)(*(int*)((nint)_Right + 20)))
      rightText = (sbyte*)(*(int*)_Right);
    else
      rightText = (sbyte*)_Right;
    return ipw(text, rightText, _Off, rightLength);
  }

  internal static unsafe boost.filesystem.directory_entry* lgi(boost.ft *iterator) => (boost.filesystem.directory_entry*)(*(int*)iterator);

  internal static unsafe boost.filesystem.directory_entry* lgj(boost.ft *iterator) => (boost.filesystem.directory_entry*)(*(int*)iterator);

  /// <summary>
  /// Advances the iterator in place with mnj and returns the same object, now at the next entry.
  /// </summary>
  internal static unsafe boost.filesystem.directory_iterator* lgk(boost.ft *iterator)
  {
    mnj((boost.filesystem.directory_iterator*)iterator, 0);
    return (boost.filesystem.directory_iterator*)iterator;
  }

  /// <summary>
  /// Zeroes both words of target.
  /// </summary>
  internal static unsafe boost.el* ext(boost.el *target)
  {
    *(int*)target = 0;
    *(int*)((nint)target + 4) = 0;
    return target;
  }
}
