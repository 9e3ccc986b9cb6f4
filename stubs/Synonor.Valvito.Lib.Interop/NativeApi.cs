// Stand-in for the maker's interop library Synonor.Valvito.Lib.Interop, which is not to be had.
// Written from its only caller, Licensing/NativeApiWrapper.cs: it loads a native library by path
// through .NET's NativeLibrary and hands out its exports as delegates. It knows nothing of
// licences; with no library at the path, Initialize throws and nothing is loaded.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Synonor.Valvito.Lib.Interop
{
    public abstract class NativeApi : IDisposable
    {
        private readonly string _libraryPath;
        private IntPtr _handle;

        protected NativeApi(string libraryPath, bool allowMultipleLoads)
        {
            _libraryPath = libraryPath;
        }

        /// <summary>
        /// Loads the library, then lets the derived class bind its exports.
        /// </summary>
        protected void Initialize()
        {
            _handle = NativeLibrary.Load(Path.GetFullPath(_libraryPath));
            CreateFunctions();
        }

        protected abstract void CreateFunctions();

        /// <summary>
        /// Returns the export as a delegate, or null when the library has no such export.
        /// </summary>
        protected TDelegate GetDelegate<TDelegate>(string exportName) where TDelegate : Delegate
        {
            IntPtr address;
            if (_handle == IntPtr.Zero || !NativeLibrary.TryGetExport(_handle, exportName, out address))
                return null;
            return Marshal.GetDelegateForFunctionPointer<TDelegate>(address);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_handle == IntPtr.Zero)
                return;
            NativeLibrary.Free(_handle);
            _handle = IntPtr.Zero;
        }
    }
}
