/*
 * Small helpers for a partial class, most of which take a raw struct pointer and read, write or
 * return a field at a fixed byte offset. Some manager objects come from create-once getters that
 * cache the instance in a static field. The PlaybackManager__ wrappers ignore their pointer and
 * forward to the object from SaveRestore.PlaybackManagerRef.sGet(). One group shares a tree
 * layout: the container holds a head node pointer at offset 0 and a count at 4, and each 24-byte
 * node holds three node pointers at 0, 4 and 8, flag bytes at 12 and 13, and its value from 16.
 * The rest covers thread shutdown, window-message forwarding, string marshalling and GCHandle
 * slots kept in 32-bit fields.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	internal unsafe static void jky(MainFrame* self)
	{
		// The int at offset 400 of the frame is passed by value, so mkk cannot change the frame's
		// field through it.
		mkk(*(int*)((byte*)self + 400));
	}

	internal unsafe static void jkz(Bitlib.AttributeManager* self)
	{
		// The 32-bit counter at offset 16 is incremented in place with no limit check. In C#'s
		// default unchecked context, int.MaxValue + 1 wraps to int.MinValue.
		int* counter = (int*)((byte*)self + 16);
		*counter = *counter + 1;
	}

	internal unsafe static PersonActionHandler* jla(InlineStabManager* self)
	{
		// This returns an interior pointer, not a copy. It is valid only while self is alive, and
		// writes through it change self.
		return (PersonActionHandler*)((byte*)self + 32);
	}

	internal unsafe static void PlaybackManager__doLock(SaveRestore.PlaybackManager* self)
	{
		// self is never read here or in any other PlaybackManager__ wrapper. Every call reaches
		// whatever object sGet() returns, whichever pointer the caller passes.
		SaveRestore.PlaybackManagerRef.sGet().doLock();
	}

	internal unsafe static void PlaybackManager__doUnlock(SaveRestore.PlaybackManager* self)
	{
		SaveRestore.PlaybackManagerRef.sGet().doUnlock();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PlaybackManager__isLocked(SaveRestore.PlaybackManager* self)
	{
		return SaveRestore.PlaybackManagerRef.sGet().isLocked();
	}

	internal unsafe static void PlaybackManager__waitForUnlock(SaveRestore.PlaybackManager* self)
	{
		SaveRestore.PlaybackManagerRef.sGet().waitForUnlock();
	}

	internal unsafe static SaveRestore.PlaybackManager* PlaybackManager__getInstance()
	{
		// The first call allocates the 2872-byte block and caches it in dsr; later calls return
		// the cached pointer. If @new returns null, result stays null, dsr stays null and the next
		// call tries again.
		if (Module1.dsr == null)
		{
			SaveRestore.PlaybackManager* memory = (SaveRestore.PlaybackManager*)@new(2872u);
			bool constructed = false;
			SaveRestore.PlaybackManager* result = null;
			try
			{
				if (memory != null)
				{
					result = jld(memory);
				}
				// constructed becomes true only after jld returns. If jld throws, the finally
				// frees the block, the exception propagates and dsr is never assigned.
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete(memory);
				}
			}
			Module1.dsr = result;
		}
		return Module1.dsr;
	}

	internal unsafe static void PlaybackManager__stopRecording(SaveRestore.PlaybackManager* self)
	{
		SaveRestore.PlaybackManagerRef.sGet().stopRecording();
	}

	internal unsafe static void PlaybackManager__startRecording(SaveRestore.PlaybackManager* self)
	{
		SaveRestore.PlaybackManagerRef.sGet().startRecording();
	}

	internal unsafe static void PlaybackManager__resumeRecording(SaveRestore.PlaybackManager* self)
	{
		SaveRestore.PlaybackManagerRef.sGet().resumeRecording();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PlaybackManager__isPerformingPlayback(SaveRestore.PlaybackManager* self)
	{
		return SaveRestore.PlaybackManagerRef.sGet().isPerformingPlayback();
	}

	internal unsafe static void PlaybackManager__setIsCapableOfRecording(SaveRestore.PlaybackManager* self, int manikinAsInt)
	{
		// The cast to uint makes negative input huge, so only 0 through 4 enable recording. For
		// example, 3 gives true, 5 gives false, and -1 becomes 0xFFFFFFFF, which gives false.
		if ((uint)manikinAsInt <= 4u)
		{
			SaveRestore.PlaybackManagerRef.sGet().setIsCapableOfRecording(true);
		}
		else
		{
			SaveRestore.PlaybackManagerRef.sGet().setIsCapableOfRecording(false);
		}
	}

	internal unsafe static std.ed* jmi(std.ed* self, std.ed* _Right)
	{
		// This forwards to the four-argument gne with position 0 and count uint.MaxValue. The
		// two-argument gne below does exactly the same.
		return gne(self, _Right, 0u, uint.MaxValue);
	}

	internal unsafe static Active.DocEventBoolAction* jmj(Active.bpe* self)
	{
		// This is a pure pointer reinterpretation. It holds only if the DocEventBoolAction data
		// starts at the same address as the bpe object.
		return (Active.DocEventBoolAction*)self;
	}

	internal unsafe static PersonActionHandler* jmk(std.bpf* self)
	{
		// This returns the pointer stored in the first field of self, not the address of that
		// field. jnk is identical.
		return *(PersonActionHandler**)self;
	}

	internal unsafe static void jmw(Active.gk* self)
	{
	}

	internal unsafe static gl* jmx(Active.gk* self)
	{
		return (gl*)((byte*)self + 4);
	}

	internal unsafe static gl* jmy(Active.gk* self)
	{
		return (gl*)((byte*)self + 28);
	}

	internal unsafe static UDPHeartBeat* jnb(std.amk* self)
	{
		// This reads the pointer stored at offset 0 of self. jno is identical.
		return *(UDPHeartBeat**)self;
	}

	internal unsafe static std.ed* gne(std.ed* self, std.ed* _Right)
	{
		return gne(self, _Right, 0u, uint.MaxValue);
	}

	internal unsafe static PersonActionHandler* jnk(std.bpf* self)
	{
		return *(PersonActionHandler**)self;
	}

	internal unsafe static UDPHeartBeat* jno(std.amk* self)
	{
		return *(UDPHeartBeat**)self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool joa(std.ed* _Left, std.ed* _Right)
	{
		// joa is the exact negation of fcj for the same pair of arguments.
		return !fcj(_Left, _Right);
	}

	internal unsafe static void joz()
	{
		// joz, jpa, jyp and jyq each store a fresh lwy() result in their own static, while jpb and
		// jyr use lwz(). Calling one again overwrites the earlier value.
		Module1.dzc = lwy();
	}

	internal unsafe static void jpa()
	{
		Module1.dza = lwy();
	}

	internal unsafe static void jpb()
	{
		Module1.dyy = lwz();
	}

	internal unsafe static Signal0* jpg(Active.Serializable* self)
	{
		return (Signal0*)((byte*)self + 4);
	}

	internal unsafe static void jph(Active.Serializable* self)
	{
		// The Signal0 handed to jkn sits at offset 4, the same address that jpg returns.
		Module1.jkn((Signal0*)((byte*)self + 4));
	}

	internal unsafe static void jpi(Active.Serializable* self)
	{
	}

	/// <summary>
	/// Same create-once pattern as PlaybackManager__getInstance: 4432 bytes, cached in dyt, and the
	/// block is freed if jpp throws.
	/// </summary>
	internal unsafe static UnitTestManager* UnitTestManager__getInstance()
	{
		if (Module1.dyt == null)
		{
			UnitTestManager* memory = (UnitTestManager*)@new(4432u);
			bool constructed = false;
			UnitTestManager* result = null;
			try
			{
				if (memory != null)
				{
					result = jpp(memory);
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete(memory);
				}
			}
			// As with dsr, if @new returns null, dyt stays null and null is returned.
			Module1.dyt = result;
		}
		return Module1.dyt;
	}

	internal unsafe static void jpw(UnitTestManager* self)
	{
	}

	internal unsafe static double jqk(Active.gc* self)
	{
		// jqk and jql read two independent doubles at offsets 56 and 64. Only the one at 56 is
		// changed by jqq.
		return *(double*)((byte*)self + 56);
	}

	internal unsafe static double jql(Active.gc* self)
	{
		return *(double*)((byte*)self + 64);
	}

	internal unsafe static void jqn(Active.gc* self)
	{
	}

	internal unsafe static gd* jqo(Active.gc* self)
	{
		return (gd*)((byte*)self + 4);
	}

	internal unsafe static gd* jqp(Active.gc* self)
	{
		return (gd*)((byte*)self + 28);
	}

	internal unsafe static void jqq(Active.gc* self, double value_)
	{
		// The old value must be read before the store, otherwise the first jsh call would see the
		// new one. For example, if the field holds 1.5 and value_ is 2.0, the calls are jsh(+4,
		// 1.5) then jsh(+28, 2.0).
		double previous = *(double*)((byte*)self + 56);
		*(double*)((byte*)self + 56) = value_;
		jsh((gd*)((byte*)self + 4), previous);
		jsh((gd*)((byte*)self + 28), *(double*)((byte*)self + 56));
	}

	internal unsafe static Active.fq* jrb(Active.bgj* self)
	{
		return *(Active.fq**)((byte*)self + 52);
	}

	internal unsafe static Active.fq* jrc(Active.bgj* self)
	{
		return *(Active.fq**)((byte*)self + 56);
	}

	internal unsafe static void jre(Active.bgj* self)
	{
	}

	internal unsafe static bgk* jrf(Active.bgj* self)
	{
		return (bgk*)((byte*)self + 4);
	}

	internal unsafe static bgk* jrg(Active.bgj* self)
	{
		return (bgk*)((byte*)self + 28);
	}

	internal unsafe static void jrh(Active.bgj* self, Active.fq* value_)
	{
		// This follows the jqq pattern for the pointer at offset 52. The bgk at +4 gets the old
		// pointer and the one at +28 gets the new one. The pointer at 56 that jrc reads is not
		// touched.
		Active.fq* previous = *(Active.fq**)((byte*)self + 52);
		*(Active.fq**)((byte*)self + 52) = value_;
		jsk((bgk*)((byte*)self + 4), previous);
		jsk((bgk*)((byte*)self + 28), *(Active.fq**)((byte*)self + 52));
	}

	internal unsafe static void jrk(std.gu* self)
	{
		// Both calls act on the member embedded at offset 104, not on self. mdz sees the same
		// address reinterpreted as std.iq.
		std.gu* inner = (std.gu*)((byte*)self + 104);
		jsm(inner);
		mdz((std.iq*)inner);
	}

	internal unsafe static void jrl(std.jg* self)
	{
		// This frees the head node whose pointer sits at offset 0, the one installed by jty. The
		// count and the other nodes are left as they are. jrv and jse do the same for containers
		// set up by jul and jus.
		delete(*(void**)self);
	}

	internal unsafe static void jrv(std.my* self)
	{
		delete(*(void**)self);
	}

	/// <summary>
	/// The flag byte at 29 is set before the container at 40 is handed to jtb. jrx then receives
	/// -1, the address of the int at 36, and true.
	/// </summary>
	internal unsafe static void jrw(Active.fq* self)
	{
		*(sbyte*)((byte*)self + 29) = 1;
		jtb((std.hb*)((byte*)self + 40));
		jrx(self, -1, (int*)((byte*)self + 36), true);
	}

	/// <summary>
	/// The head pointer and count are zeroed first, then the head is replaced by what juu returns.
	/// jsy, jty, jul and jus repeat these three steps, and all of them leave the count at 0.
	/// </summary>
	internal unsafe static std.jd* jry(std.jd* self)
	{
		*(std.je**)self = null;
		*(int*)((byte*)self + 4) = 0;
		*(std.je**)self = juu((std.lf*)self);
		return self;
	}

	internal unsafe static std.da* jsa(std.hb* self, std.da* result)
	{
		*(std.je**)result = *(std.je**)self;
		return result;
	}

	internal unsafe static uint jsb(std.hb* self)
	{
		// The signed count at offset 4 is reinterpreted as uint, so it never comes out negative;
		// -1 would read as 4294967295.
		return (uint)(*(int*)((byte*)self + 4));
	}

	internal unsafe static void jse(std.lf* self)
	{
		delete(*(void**)self);
	}

	internal unsafe static std.da* jso(std.da* self)
	{
		*(std.je**)self = null;
		return self;
	}

	internal unsafe static std.hy* jsp(std.da* self)
	{
		// An iterator is just a node pointer in its first field. The value begins 16 bytes into
		// that node, the same offset jtj, jui and juq use.
		return (std.hy*)((byte*)*(std.je**)self + 16);
	}

	internal unsafe static std.da* jsq(std.da* self)
	{
		jtq((std.kp*)self);
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool jsr(std.da* self, std.da* _Right)
	{
		// Only the first 32-bit word, the node pointer, is compared. jto is the equality form of
		// the same test.
		return *(int*)self != *(int*)_Right;
	}

	internal unsafe static std.hb* jsy(std.hb* self, std.jf* _Parg, std.bqs* _Al)
	{
		*(std.je**)self = null;
		*(int*)((byte*)self + 4) = 0;
		*(std.je**)self = juu((std.lf*)self);
		return self;
	}

	internal unsafe static std.kw* jsa(std.hb* self, std.kw* result)
	{
		*(std.je**)result = *(std.je**)self;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool jsz(std.hb* self)
	{
		// Emptiness depends only on the count at offset 4, not on the head node or its links.
		return *(int*)((byte*)self + 4) == 0;
	}

	internal unsafe static std.da* jtc(std.hb* self, std.da* result, int* _Keyval)
	{
		*(std.je**)result = jtu(self, _Keyval);
		return result;
	}

	internal unsafe static std.je** jtd(std.hb* self)
	{
		return *(std.je***)self;
	}

	internal unsafe static int* jte(std.hb* self, std.je* _Pnode)
	{
		return (int*)((byte*)_Pnode + 16);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool jtf(std.jf* self, int* _Left, int* _Right)
	{
		// Keys are ordered by signed int value, so -3 comes before 2. Equal keys compare false
		// both ways.
		return *_Left < *_Right;
	}

	/// <summary>
	/// result is returned untouched and nothing is copied into it. jtz and jth behave the same way.
	/// </summary>
	internal unsafe static std.jf* jtg(std.jg* self, std.jf* result)
	{
		return result;
	}

	internal unsafe static std.bqs* jth(std.bqs* self)
	{
		return self;
	}

	internal unsafe static void jti(std.lf* self, std.je* _Pnode)
	{
		delete(_Pnode);
	}

	internal unsafe static std.hy* jtj(std.je* _Pnode)
	{
		return (std.hy*)((byte*)_Pnode + 16);
	}

	internal unsafe static void jtl(Active.bgh* self)
	{
		// The bgk at offset 436 receives the pointer stored at 460, the same call jrh makes for
		// its second member.
		jsk((bgk*)((byte*)self + 436), *(Active.fq**)((byte*)self + 460));
	}

	internal unsafe static std.da* jso(std.da* self, std.je* _Pnode, std.jh* _Plist)
	{
		*(std.je**)self = _Pnode;
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool jto(std.da* self, std.da* _Right)
	{
		return *(int*)self == *(int*)_Right;
	}

	internal unsafe static std.kp* jtp(std.kp* self)
	{
		*(std.je**)self = null;
		return self;
	}

	internal unsafe static std.je* jtr(std.kp* self)
	{
		return *(std.je**)self;
	}

	internal unsafe static std.kw* jtc(std.hb* self, std.kw* result, int* _Keyval)
	{
		*(std.je**)result = mqt(self, _Keyval);
		return result;
	}

	internal unsafe static void jtt(std.hb* self, std.je* _Rootnode)
	{
		std.je* node = _Rootnode;
		// A node whose byte at 13 is nonzero ends the walk and is never freed, so the head
		// survives. For each other node, the subtree at offset 8 is cleared by recursion, the walk
		// moves to the link at offset 0, and the node just left is deleted. Recursion depth
		// follows only the +8 links; the +0 chain is walked by the loop.
		if (*(sbyte*)((byte*)_Rootnode + 13) == 0)
		{
			do
			{
				jtt(self, *(std.je**)((byte*)node + 8));
				node = *(std.je**)node;
				delete(_Rootnode);
				_Rootnode = node;
			}
			while (*(sbyte*)((byte*)node + 13) == 0);
		}
	}

	internal unsafe static std.je** jtv(std.hb* self)
	{
		// These return the address of the head node's link field (+8 here, +4 in jtw), not the
		// linked node, so callers can overwrite the link itself.
		return (std.je**)((byte*)*(std.je**)self + 8);
	}

	internal unsafe static std.je** jtw(std.hb* self)
	{
		return (std.je**)((byte*)*(std.je**)self + 4);
	}

	internal unsafe static int* jtx(std.hb* self, std.hy* _Val)
	{
		// The key is the first int of the stored value, so key and value share an address.
		return (int*)_Val;
	}

	internal unsafe static std.jg* jty(std.jg* self, std.jf* comparer, std.bqs* _Al)
	{
		*(std.je**)self = null;
		*(int*)((byte*)self + 4) = 0;
		*(std.je**)self = juu((std.lf*)self);
		return self;
	}

	internal unsafe static std.lg* jtz(std.lf* self, std.lg* result)
	{
		return result;
	}

	internal unsafe static void jua(std.lg* self, std.je* _Ptr, uint _Count)
	{
		// _Count is ignored; the single block at _Ptr is freed whatever its size. jun behaves the
		// same.
		delete(_Ptr);
	}

	internal unsafe static sbyte* jub(std.je* _Pnode)
	{
		// Flag bytes sit at offset 13, the one jtt tests to stop, and at offset 12 (see juo).
		return (sbyte*)((byte*)_Pnode + 13);
	}

	internal unsafe static std.je** juc(std.je* _Pnode)
	{
		return (std.je**)_Pnode;
	}

	internal unsafe static std.je** jud(std.je* _Pnode)
	{
		return (std.je**)((byte*)_Pnode + 4);
	}

	internal unsafe static std.je** jue(std.je* _Pnode)
	{
		return (std.je**)((byte*)_Pnode + 8);
	}

	internal unsafe static std.kp* jtp(std.kp* self, std.je* _Pnode, std.jh* _Plist)
	{
		*(std.je**)self = _Pnode;
		return self;
	}

	internal unsafe static std.kw* juh(std.kw* self, std.je* _Pnode, std.jh* _Plist)
	{
		*(std.je**)self = _Pnode;
		return self;
	}

	internal unsafe static std.hy* jui(std.kw* self)
	{
		return (std.hy*)((byte*)*(std.je**)self + 16);
	}

	internal unsafe static std.my* jul(std.my* self, std.bqs* _Al)
	{
		*(std.je**)self = null;
		*(int*)((byte*)self + 4) = 0;
		*(std.je**)self = juu((std.lf*)self);
		return self;
	}

	internal unsafe static std.lg* jum(std.lg* self)
	{
		return self;
	}

	internal unsafe static void jun(std.ly* self, std.je* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	internal unsafe static sbyte* juo(std.je* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 12);
	}

	internal unsafe static std.hy* juq(std.kw* self)
	{
		return (std.hy*)((byte*)*(std.je**)self + 16);
	}

	internal unsafe static std.hy* jur(std.hy* _Val)
	{
		return _Val;
	}

	internal unsafe static std.lf* jus(std.lf* self, std.bqs* allocator)
	{
		*(std.je**)self = null;
		*(int*)((byte*)self + 4) = 0;
		*(std.je**)self = juu(self);
		return self;
	}

	internal unsafe static std.ly* jut(std.ly* self)
	{
		return self;
	}

	internal unsafe static std.jh* juv(std.jh* self)
	{
		*(std.je**)self = null;
		*(int*)((byte*)self + 4) = 0;
		return self;
	}

	internal unsafe static std.je* juw(std.lg* self, uint _Count)
	{
		void* memory = null;
		// A count of 0 returns null without allocating. Each node takes 24 bytes, and 178956970 ×
		// 24 = 4294967280 still fits in a uint, while 178956971 × 24 would exceed uint.MaxValue
		// and wrap.
		if (_Count != 0u)
		{
			if (178956970u < _Count)
			{
				// lxf is called both for a count over the limit and for a failed allocation. If
				// lxf returns, null goes back to the caller. jux and jvm repeat this logic
				// exactly.
				lxf();
				return null;
			}
			memory = @new(_Count * 24u);
			if (memory == null)
			{
				lxf();
				return null;
			}
		}
		return (std.je*)memory;
	}

	internal unsafe static std.je* jux(std.ly* self, uint _Count)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			if (178956970u < _Count)
			{
				lxf();
				return null;
			}
			memory = @new(_Count * 24u);
			if (memory == null)
			{
				lxf();
				return null;
			}
		}
		return (std.je*)memory;
	}

	internal unsafe static std.mk* jve(std.mk* self, int* b)
	{
		*(int**)self = b;
		return self;
	}

	internal unsafe static std.kw* jvf(std.hb* self, std.kw* result, std.da _Where, std.piecewise_construct_t* piecewise, std.mk* keyArgs, std.dr* valueArgs)
	{
		// The node is built first. jvu then receives the position _Where, the node's value address
		// 16 bytes in, and the node itself.
		std.je* node = jvt((std.my*)self, piecewise, keyArgs, valueArgs);
		jvu(self, result, _Where, (std.hy*)((byte*)node + 16), node);
		return result;
	}

	internal unsafe static std.je** jvg(std.je** _Val)
	{
		return _Val;
	}

	internal unsafe static void jvh(std.lg* self, std.je** _Ptr)
	{
	}

	internal unsafe static std.hy* jvi(std.hy* _Val)
	{
		return _Val;
	}

	internal unsafe static void jvj(std.lg* self, std.hy* _Ptr)
	{
	}

	internal unsafe static int* jvk(std.hy* _Val)
	{
		return (int*)_Val;
	}

	internal unsafe static void jvl(std.lg* self, std.je** _Ptr, std.je** value)
	{
		bool constructed = false;
		try
		{
			// A null _Ptr skips the store. constructed is set only after the copy, so the finally
			// frees _Ptr only if the copy did not finish. jvy and jwm are identical.
			if (_Ptr != null)
			{
				*_Ptr = *value;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	internal unsafe static std.je* jvm(uint _Count, std.je* hint)
	{
		void* memory = null;
		if (_Count != 0u)
		{
			if (178956970u < _Count)
			{
				lxf();
				return null;
			}
			memory = @new(_Count * 24u);
			if (memory == null)
			{
				lxf();
				return null;
			}
		}
		return (std.je*)memory;
	}

	internal unsafe static std.mk* fhc(std.mk* self, int* _This_arg)
	{
		*(int**)self = _This_arg;
		return self;
	}

	internal unsafe static std.mk* jvs(std.mk* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void jvv(std.ly* _Al, std.je** _Ptr)
	{
	}

	internal unsafe static void jvw(std.ly* _Al, std.hy* _Ptr)
	{
	}

	internal unsafe static std.je** jvx(std.je** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void jvy(std.ly* _Al, std.je** _Ptr, std.je** value)
	{
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *value;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	internal unsafe static std.ni* jwa(std.ni* self, int* _Arg)
	{
		*(int**)self = _Arg;
		return self;
	}

	internal unsafe static void jwb(std.hb* self, std.je* _Newnode)
	{
		delete(_Newnode);
	}

	internal unsafe static void jwd(std.my* self, std.je* _Pnode)
	{
		delete(_Pnode);
	}

	internal unsafe static std.da* jwe(std.da* self)
	{
		jwf((std.kp*)self);
		return self;
	}

	internal unsafe static void jwg(std.lg* self, std.hy* _Ptr, std.piecewise_construct_t* piecewise, std.mk* keyArgs, std.dr* valueArgs)
	{
		jxe((std.ly*)self, _Ptr, piecewise, keyArgs, valueArgs);
	}

	internal unsafe static std.hy* jwh(std.hy* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void jwk(std.ly* _Al, std.je** _Ptr)
	{
	}

	internal unsafe static void jwl(std.ly* _Al, std.hy* _Ptr)
	{
	}

	internal unsafe static void jwm(std.ly* _Al, std.je** _Ptr, std.je** value)
	{
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *value;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool jwn(double* arg, std.dq* result)
	{
		return jwq(arg, result);
	}

	internal unsafe static uint jwo(std.hb* self)
	{
		// This is the same 178956970 cap that the allocators check. jwr, jww and jwx return it
		// too.
		return 178956970u;
	}

	internal unsafe static std.kw* jwp(std.kw* self)
	{
		jwf((std.kp*)self);
		return self;
	}

	internal unsafe static uint jwr(std.lg* self)
	{
		return 178956970u;
	}

	internal unsafe static boost.detail.ny* jws(boost.detail.ny* self)
	{
		*(sbyte**)((byte*)self + 32) = (sbyte*)((byte*)self + 1);
		*(sbyte**)((byte*)self + 36) = (sbyte*)((byte*)self + 30);
		return self;
	}

	internal unsafe static sbyte* jwt(boost.detail.ny* self)
	{
		return *(sbyte**)((byte*)self + 32);
	}

	internal unsafe static sbyte* jwu(boost.detail.ny* self)
	{
		return *(sbyte**)((byte*)self + 36);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool jwv(boost.detail.ny* self, double val)
	{
		return jxc(self, val);
	}

	internal unsafe static uint jww(std.ly* _Al)
	{
		return 178956970u;
	}

	internal unsafe static uint jwx(std.ly* self)
	{
		return 178956970u;
	}

	internal unsafe static void jwy(std.ly* _Al, std.hy* _Ptr, std.piecewise_construct_t* piecewise, std.mk* keyArgs, std.dr* valueArgs)
	{
		jxe(_Al, _Ptr, piecewise, keyArgs, valueArgs);
	}

	internal unsafe static std.je* jwz(std.hb* self, std.je* _Node, std.hy* value)
	{
		return _Node;
	}

	internal unsafe static std.kw* jxf(std.kw* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.kw* jxg(std.kw* _Arg)
	{
		return _Arg;
	}

	internal unsafe static long jxi(double* value)
	{
		// The argument is never read; the result is always 17.
		return 17L;
	}

	internal unsafe static std.mk* jxj(std.mk* self, std.mk* _Right)
	{
		*(int*)self = *(int*)_Right;
		return self;
	}

	internal unsafe static std.dr* jxm(std.mk* self)
	{
		return (std.dr*)self;
	}

	internal unsafe static std.mk* jxr(std.mk* _Arg)
	{
		return _Arg;
	}

	internal unsafe static int* jxs(std.mk* _Tuple)
	{
		return *(int**)_Tuple;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool jyb(std.dt.sentry* self)
	{
		// The sentry's state is the byte at offset 4, read the same way by jyj.
		return *((byte*)self + 4) != 0;
	}

	internal unsafe static void jyc(std.dt.sentry* self)
	{
		jye((std.dt._Sentry_base*)self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool jyj(std.dv.sentry* self)
	{
		return *((byte*)self + 4) != 0;
	}

	internal unsafe static void Connection__move(Connection* self, Connection* obj)
	{
		*(int*)self = *(int*)obj;
		*(int*)obj = 0;
	}

	internal unsafe static void Connection__release(Connection* self)
	{
		// A zero handle means there is nothing to release. Zeroing after fpd makes a second call a
		// no-op.
		uint handle = (uint)(*(int*)self);
		if (handle != 0u)
		{
			fpd(handle);
			*(int*)self = 0;
		}
	}

	internal unsafe static Connection* Connection__ctor(Connection* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal unsafe static void jyp()
	{
		Module1.efh = lwy();
	}

	internal unsafe static void jyq()
	{
		Module1.eff = lwy();
	}

	internal unsafe static void jyr()
	{
		Module1.efd = lwz();
	}

	internal unsafe static boost.filesystem.path* evp(boost.filesystem.path* self, char* s)
	{
		fjm((std.ed*)self, s);
		return self;
	}

	internal unsafe static void ConnectionThreadWrapper__threadProc(void* pParams)
	{
		// _endthread ends the calling thread right after jzk returns, so this procedure never
		// returns to its caller.
		jzk((ConnectionThreadWrapper*)pParams);
		_endthread();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ConnectionThreadWrapper__isRunning(ConnectionThreadWrapper* self)
	{
		// isRunning reads byte 4, while stop only writes the request byte at 6 and does not wait
		// for byte 4 to clear.
		return *((byte*)self + 4) != 0;
	}

	internal unsafe static void ConnectionThreadWrapper__stop(ConnectionThreadWrapper* self)
	{
		*(sbyte*)((byte*)self + 6) = 1;
	}

	internal unsafe static std.dq* jza(OptionsManager* self)
	{
		return (std.dq*)((byte*)self + 428);
	}

	internal unsafe static Signal0* jzb(ModelManager* self)
	{
		return (Signal0*)((byte*)self + 5676);
	}

	internal unsafe static alr* jzc(StatusManager* self, StatusManager.StatusPriorityEnum priority)
	{
		return kci((alq*)((byte*)self + 480), (int)priority);
	}

	internal unsafe static void* ConnectionThreadWrapper__scalarDeletingDestructor(ConnectionThreadWrapper* self, uint flags)
	{
		*(sbyte*)((byte*)self + 6) = 1;
		// The stop request is written first, then byte 4 is polled every 100 ms. With no timeout,
		// this blocks for as long as byte 4 stays nonzero.
		if (*((byte*)self + 4) != 0)
		{
			do
			{
				Sleep(100u);
			}
			while (*((byte*)self + 4) != 0);
		}
		// Bit 0 of flags frees the wrapper after the thread stops. Deleting before the wait ends
		// would free memory the running thread still uses. The returned pointer is dangling when
		// this bit is set.
		if ((flags & 1u) != 0)
		{
			delete(self);
		}
		return self;
	}

	/// <summary>
	/// Same stop-and-wait as ConnectionThreadWrapper__scalarDeletingDestructor, but the wrapper is
	/// never freed.
	/// </summary>
	internal unsafe static void ConnectionThreadWrapper__dtor(ConnectionThreadWrapper* self)
	{
		*(sbyte*)((byte*)self + 6) = 1;
		if (*((byte*)self + 4) != 0)
		{
			do
			{
				Sleep(100u);
			}
			while (*((byte*)self + 4) != 0);
		}
	}

	internal unsafe static int jzn(j.VSComNotifyWindow* self, uint wparam, int lparam)
	{
		// These message handlers forward the int at offset 116, plus lparam where needed, and
		// always return 0. wparam is never read, and jzs does nothing.
		jzy(*(int*)((byte*)self + 116), lparam);
		return 0;
	}

	internal unsafe static int jzo(j.VSComNotifyWindow* self, uint wparam, int lparam)
	{
		kab(*(int*)((byte*)self + 116), lparam);
		return 0;
	}

	internal unsafe static int jzp(j.VSComNotifyWindow* self, uint wparam, int lparam)
	{
		kae(*(int*)((byte*)self + 116));
		return 0;
	}

	internal unsafe static int jzq(j.VSComNotifyWindow* self, uint wparam, int lparam)
	{
		kag(*(int*)((byte*)self + 116));
		return 0;
	}

	internal unsafe static int jzr(j.VSComNotifyWindow* self, uint wparam, int lparam)
	{
		kah(*(int*)((byte*)self + 116), lparam);
		return 0;
	}

	internal unsafe static int jzs(j.VSComNotifyWindow* self, uint wparam, int lparam)
	{
		return 0;
	}

	internal unsafe static AFX_MSGMAP* jzw(j.VSComNotifyWindow* self)
	{
		return jzx();
	}

	internal unsafe static void kaf(VSComManager* self)
	{
	}

	internal unsafe static void VSComManager__closeConnection(VSComManager* self)
	{
		// The member at offset 1116 is reinterpreted as brk. CloseConnection runs only when kcg
		// returns non-null for it; otherwise the call does nothing.
		VSComManager* connectionHolder = (VSComManager*)((byte*)self + 1116);
		if (kcg((brk*)connectionHolder) != null)
		{
			kch((brk*)connectionHolder).CloseConnection();
		}
	}

	internal unsafe static void kba(VSComManager* self)
	{
	}

	internal unsafe static void VSComManager__storeUnifiedValue(VSComManager* self, std.ed* unifiedId, std.ed* value, IUnifiedResponseSource* source)
	{
		// The overload with a source writes into the map at offset 24 and never reads source. The
		// two-argument overload writes into the map at offset 52.
		mqc(gjx((std.eo*)((byte*)self + 24), unifiedId), value);
	}

	internal unsafe static void VSComManager__storeUnifiedValue(VSComManager* self, std.ed* unifiedId, std.ed* value)
	{
		mqc(gjx((std.eo*)((byte*)self + 52), unifiedId), value);
	}

	internal unsafe static void kbn(VSComManager* self, std.eo* paramsAndValues, IUnifiedResponseSource* source)
	{
		// self points 28 bytes into a VSComManager. Subtracting 28 reaches the enclosing object,
		// and source is dropped before forwarding. kbo does the same.
		kbn((VSComManager*)((byte*)self - 28), paramsAndValues);
	}

	internal unsafe static void kbo(VSComManager* self, IUnifiedResponseSource* source)
	{
		kbo((VSComManager*)((byte*)self - 28));
	}

	internal unsafe static void kbq(object source, EventArgs e)
	{
		// Nothing happens while eer is null. PostMessageA queues message 1176 to the window handle
		// at offset 32 without waiting. kbt and kbu differ only in the message number (1173 and
		// 1174).
		if (Module1.eer != null)
		{
			PostMessageA(*(int*)((byte*)Module1.eer + 32), 1176u, 0u, 0);
		}
	}

	internal unsafe static void kbt(object source, EventArgs e)
	{
		if (Module1.eer != null)
		{
			PostMessageA(*(int*)((byte*)Module1.eer + 32), 1173u, 0u, 0);
		}
	}

	internal unsafe static void kbu(object source, EventArgs e)
	{
		if (Module1.eer != null)
		{
			PostMessageA(*(int*)((byte*)Module1.eer + 32), 1174u, 0u, 0);
		}
	}

	internal unsafe static void MarshalString(string s, std.dq* os)
	{
		IntPtr buffer = Marshal.StringToHGlobalAnsi(s);
		sbyte* chars = (sbyte*)buffer.ToPointer();
		uint length;
		// The length is counted up to the first NUL, so "abc" gives 3 and "" gives 0. A string
		// with an embedded NUL passes only the part before it.
		if (*chars != 0)
		{
			sbyte* end = chars;
			do
			{
				end++;
			}
			while (*end != 0);
			length = (uint)(end - chars);
		}
		else
		{
			length = 0u;
		}
		fly(os, chars, length);
		IntPtr toFree = new IntPtr(chars);
		// The ANSI buffer is freed as soon as fly returns, so fly must not keep the chars pointer.
		Marshal.FreeHGlobal(toFree);
	}

	/// <summary>
	/// Wide-character version of MarshalString: the UTF-16 copy is measured up to the first NUL,
	/// passed to fjp, then freed.
	/// </summary>
	internal unsafe static void MarshalString(string s, std.ed* os)
	{
		IntPtr buffer = Marshal.StringToHGlobalUni(s);
		char* chars = (char*)buffer.ToPointer();
		uint length;
		if (*chars != '\0')
		{
			char* end = chars;
			do
			{
				end++;
			}
			while (*end != '\0');
			length = (uint)(end - chars);
		}
		else
		{
			length = 0u;
		}
		fjp(os, chars, length);
		IntPtr toFree = new IntPtr(chars);
		Marshal.FreeHGlobal(toFree);
	}

	internal unsafe static std.ed* gje(std.ed* self, char* _Ptr)
	{
		uint length;
		// The UTF-16 length is measured up to the first NUL before it goes to fjp. jmi's char
		// overload does the same but calls gne.
		if (*_Ptr == '\0')
		{
			length = 0u;
		}
		else
		{
			char* end = _Ptr;
			do
			{
				end++;
			}
			while (*end != '\0');
			length = (uint)(end - _Ptr);
		}
		return fjp(self, _Ptr, length);
	}

	internal unsafe static std.ed* jmi(std.ed* self, char* _Ptr)
	{
		uint length;
		if (*_Ptr == '\0')
		{
			length = 0u;
		}
		else
		{
			char* end = _Ptr;
			do
			{
				end++;
			}
			while (*end != '\0');
			length = (uint)(end - _Ptr);
		}
		return gne(self, _Ptr, length);
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static brj* kby(brj* self)
	{
		// A GCHandle with no target is allocated, and its IntPtr is stored in the 32-bit field at
		// offset 0. kca sets the target later, kcb and kcc read it back, and kbz frees it. kcd
		// does the same for brk.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)self = (int)handle.ToPointer();
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void kbz(brj* self)
	{
		IntPtr handlePointer = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)handlePointer;
		// The slot is zeroed after Free, so the freed handle value is no longer held in the field.
		handle.Free();
		*(int*)self = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static brj* kca(brj* self, VsComLibPort.ParameterControllerList t)
	{
		IntPtr handlePointer = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)handlePointer;
		// The handle keeps t reachable by the collector until the target is replaced or kbz frees
		// the handle.
		handle.Target = t;
		return self;
	}

	[SecuritySafeCritical]
	internal unsafe static VsComLibPort.ParameterControllerList kcb(brj* self)
	{
		IntPtr handlePointer = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)handlePointer;
		// The target is cast back to ParameterControllerList; kcc is identical. A null target
		// comes back as null.
		return (VsComLibPort.ParameterControllerList)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static VsComLibPort.ParameterControllerList kcc(brj* self)
	{
		IntPtr handlePointer = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)handlePointer;
		return (VsComLibPort.ParameterControllerList)handle.Target;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static brk* kcd(brk* self)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)self = (int)handle.ToPointer();
		return self;
	}
}
