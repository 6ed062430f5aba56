/*
 * Bridges native getters that report results through repeated callbacks into managed collections.
 * Each Get helper creates an empty list or dictionary and wraps it in a GCHandle. It passes the
 * handle's IntPtr to the native getter as client data, together with a handler. The handler turns
 * that IntPtr back into the collection and appends one item per invocation. After the getter
 * returns, the handle is freed and the native error pointer is checked, so the handlers may only
 * run while the getter is still executing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dfx.Sdk
{
    internal static class Callbacks
    {

        #region callback handlers
        /// <summary>
        /// Receives one constraint name and its result per call; Dictionary.Add throws
        /// ArgumentException if the same name arrives twice.
        /// </summary>
        internal static void ConstraintsCallbackHandler(IntPtr client_data, IntPtr string1, ConstraintResult result)
        {
            var handle = GCHandle.FromIntPtr(client_data);
            // The as cast yields null if client_data wraps a different collection type, so each
            // handler must be paired with the collection its caller allocated.
            var target = handle.Target as Dictionary<string, ConstraintResult>;

            target.Add(Marshal.PtrToStringAnsi(string1), result);
        }

        internal static void PointCallbackHandler(IntPtr client_data, float x, float y)
        {
            var handle = GCHandle.FromIntPtr(client_data);
            var target = handle.Target as List<Point>;

            target.Add(new Point(x, y));
        }

        /// <summary>
        /// The Histogram constructor copies the bytes out of data, so nothing keeps the native
        /// pointer once the handler returns.
        /// </summary>
        internal static void MatrixCallbackHandler(IntPtr client_data, ushort rows, ushort cols, byte pixel_type, int stride, IntPtr data, byte order)
        {
            var handle = GCHandle.FromIntPtr(client_data);
            var target = handle.Target as List<Histogram>;

            target.Add(new Histogram(rows, cols, pixel_type, stride, data, order));

        }

        static void StringStringCallback(IntPtr client_data, IntPtr string1, IntPtr string2)
        {
            var handle = GCHandle.FromIntPtr(client_data);
            var target = handle.Target as Dictionary<string, string>;

            target.Add(Marshal.PtrToStringAnsi(string1), Marshal.PtrToStringAnsi(string2));
        }
        static void StringCallback(IntPtr client_data, IntPtr string1)
        {
            var handle = GCHandle.FromIntPtr(client_data);
            var target = handle.Target as List<string>;

            target.Add(Marshal.PtrToStringAnsi(string1));
        }
        #endregion

        #region functions to convert callbacks to managed classes

        internal static string GetStringFromCallback(string_getter getterFunction, IntPtr getterHandle, out IntPtr errorHandle)
        {
            var strings = new List<string>();
            // An ordinary handle, not a pinned one, is enough because the native side only carries
            // the IntPtr back to StringCallback.
            GCHandle handle = GCHandle.Alloc(strings);

            getterFunction(getterHandle,
                                        StringCallback,
                                        GCHandle.ToIntPtr(handle),
                                        out errorHandle);

            // Freed before the error check so the handle is released even when CheckAndThrow
            // throws.
            handle.Free();

            Error.CheckAndThrow(errorHandle);

            // Returns only the first string reported. If the getter reported none, indexing throws
            // ArgumentOutOfRangeException, but a native error is raised first by the check above.
            return strings[0];
        }

        internal static string GetStringFromCallback(string_getter_fromkey getterFunction, string key, IntPtr getterHandle, out IntPtr errorHandle)
        {
            var strings = new List<string>();
            GCHandle handle = GCHandle.Alloc(strings);

            getterFunction(getterHandle,
                                        key,
                                        StringCallback,
                                        GCHandle.ToIntPtr(handle),
                                        out errorHandle);

            handle.Free();

            Error.CheckAndThrow(errorHandle);

            return strings[0];
        }

        internal static List<string> GetStringListFromCallback(string_list_getter getterFunction, IntPtr getterHandle, out IntPtr errorHandle)
        {
            var strings = new List<string>();
            GCHandle handle = GCHandle.Alloc(strings);

            getterFunction(getterHandle,
                                        StringCallback,
                                        GCHandle.ToIntPtr(handle),
                                        out errorHandle);

            handle.Free();

            Error.CheckAndThrow(errorHandle);
            // An empty list comes back when the getter reports no strings and no error.
            return strings;

        }

        internal static List<string> GetStringListFromCallback(string_list_getter_fromkey getterFunction, string key, IntPtr getterHandle, out IntPtr errorHandle)
        {
            var strings = new List<string>();
            GCHandle handle = GCHandle.Alloc(strings);

            getterFunction(getterHandle,
                                        key,
                                        StringCallback,
                                        GCHandle.ToIntPtr(handle),
                                        out errorHandle);

            handle.Free();

            Error.CheckAndThrow(errorHandle);
            return strings;

        }

        internal static Dictionary<string, string> GetStringDictionaryFromCallback(string_dict_getter getterFunction, IntPtr getterHandle, out IntPtr errorHandle)
        {
            // Keys must be unique, since a repeated key makes StringStringCallback throw from
            // Dictionary.Add.
            var dict = new Dictionary<string, string>();
            GCHandle handle = GCHandle.Alloc(dict);

            getterFunction(getterHandle,
                                        StringStringCallback,
                                        GCHandle.ToIntPtr(handle),
                                        out errorHandle);

            handle.Free();

            Error.CheckAndThrow(errorHandle);

            return dict;
        }

        #endregion
    }
}
