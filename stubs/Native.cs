// Stand-ins for the scene engine's native types, which no registry serves. They are small working
// replacements: their text lives in unmanaged memory, as the dialog's pointers and sizeof expect.
using System;
using System.Runtime.InteropServices;

namespace c
{
    public unsafe struct VString
    {
        // Writes into raw memory: whatever the block held before is not freed.
        public static void Set(VString* s, string text)
        {
            s->m_text = (char*)Marshal.StringToHGlobalUni(text);
            s->m_length = text.Length;
        }

        public static string Get(VString* s)
        {
            return s->m_text == null ? "" : new string(s->m_text, 0, s->m_length);
        }

        public static void CopyFrom(VString* dst, VString* src)
        {
            Set(dst, Get(src));
        }

        public static void Destroy(VString* s)
        {
            Marshal.FreeHGlobal((IntPtr)s->m_text);
            s->m_text = null;
            s->m_length = 0;
        }

        private char* m_text;
        private int m_length;
    };

    public unsafe struct NativeNameList
    {
        public static void Destroy(NativeNameList* list)
        {
            for (int i = 0; i < list->m_count; i++)
            {
                VString.Destroy(&list->m_names[i]);
            }
            Marshal.FreeHGlobal((IntPtr)list->m_names);
            list->m_names = null;
            list->m_count = 0;
        }

        // The dialog only creates and destroys a list; Destroy releases whatever names it holds.
        private VString* m_names;
        private int m_count;
    };

    public static unsafe class VGVisionImporterExporter
    {
        public enum DataFormat
        {
            BINARY_COMPACT
        };

        public static void addVStrings(VString* s, VString* added)
        {
            string text = VString.Get(s) + VString.Get(added);
            VString.Destroy(s);
            VString.Set(s, text);
        }
    };
}
