// Stand-in for OCL_Trapeze's Windows value types (WinRect, WinPoint, WinHandle, WinPointer).
// WinHandle is a handle to a block of unmanaged memory (as GlobalAlloc would give); the engine puts
// page images in it as packed DIBs (BITMAPINFOHEADER + palette + bottom-up rows), which the product
// locks and reads/writes directly. It is a one-pointer struct so it also passes to P/Invoke as a HANDLE.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using OCL_Logging;

namespace OCL_Trapeze
{
    /// <summary>A Windows RECT: left, top, right and bottom edges in pixels.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WinRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public WinRect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width => Right - Left;
        public int Height => Bottom - Top;

        /// <summary>True if the rectangles overlap or share an edge.</summary>
        public bool Touches(WinRect other)
        {
            return Left <= other.Right && other.Left <= Right && Top <= other.Bottom && other.Top <= Bottom;
        }

        public override string ToString() => $"({Left}, {Top}) - ({Right}, {Bottom})";
    }

    /// <summary>A Windows POINT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WinPoint
    {
        public int X;
        public int Y;

        public WinPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override string ToString() => $"({X}, {Y})";
    }

    /// <summary>A handle to a block of unmanaged memory (usually a packed DIB), or a Windows handle from P/Invoke.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WinHandle : IDisposable
    {
        private IntPtr handle;

        private static int liveCount;

        public static readonly WinHandle Null = new WinHandle();

        /// <summary>Allocates <paramref name="size"/> bytes, zero-filled if <paramref name="zeroInit"/>.</summary>
        public WinHandle(long size, bool zeroInit, string description)
        {
            if (size <= 0)
                throw new TrapezeException($"Cannot allocate {size} bytes for {description}");
            handle = Marshal.AllocHGlobal(new IntPtr(size));
            if (zeroInit)
            {
                var zeros = new byte[Math.Min(size, 1 << 20)];
                for (long done = 0; done < size; done += zeros.Length)
                    Marshal.Copy(zeros, 0, handle + (int)done, (int)Math.Min(zeros.Length, size - done));
            }
            Interlocked.Increment(ref liveCount);
        }

        public bool IsNull => handle == IntPtr.Zero;

        /// <summary>Pointer to the memory block (the block does not move, so Unlock does nothing).</summary>
        public IntPtr Lock()
        {
            if (IsNull)
                throw new TrapezeException("Cannot lock a null handle");
            return handle;
        }

        public void Unlock()
        {
        }

        public void Dispose()
        {
            if (IsNull)
                return;
            Marshal.FreeHGlobal(handle);
            handle = IntPtr.Zero;
            Interlocked.Decrement(ref liveCount);
        }

        internal static int LiveCount => liveCount;

        public override string ToString() => $"0x{handle.ToInt64():x}";
    }

    /// <summary>A pointer to a block of unmanaged memory, freed on Dispose.</summary>
    public sealed class WinPointer : IDisposable
    {
        private IntPtr pointer;

        public WinPointer(int size, string description)
        {
            if (size <= 0)
                throw new TrapezeException($"Cannot allocate {size} bytes for {description}");
            pointer = Marshal.AllocHGlobal(size);
            Log.Verbose($"Allocated {size} bytes for {description}");
        }

        public static implicit operator IntPtr(WinPointer p) => p.pointer;

        public static IntPtr operator +(WinPointer p, int offset) => p.pointer + offset;

        public void Dispose()
        {
            if (pointer == IntPtr.Zero)
                return;
            Marshal.FreeHGlobal(pointer);
            pointer = IntPtr.Zero;
        }
    }
}
