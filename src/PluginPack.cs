/*
 * Wraps a managed name-and-values object in a GCHandle and passes it around as an IntPtr, so a
 * pack can cross into plug-ins as an opaque pointer. SetString and GetNameEx turn the pointer back
 * into the object. The handle keeps the object alive until DestroyCyretixPack frees it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TaldeRio
{
    //  通讯包: a handle stays valid, also inside native plug-ins, until it is destroyed
    public static class PluginPack
    {
        //  通讯包内容
        private class CyretixPack
        {
            public string m_sName = "";
            public Dictionary<string, string> m_dicValue = new Dictionary<string, string>();
        }

        //  创建通讯包
        public static IntPtr CreateCyretixPack(string sName)
        {
            CyretixPack pack = new CyretixPack();
            pack.m_sName = sName;
            // The handle is the only reference to the pack, and whoever created it must free it.
            return GCHandle.ToIntPtr(GCHandle.Alloc(pack));
        }

        //  设置字符串值
        public static void SetString(IntPtr hPack, string sKey, string sValue)
        {
            // The indexer replaces the value when the same key is set again.
            GetPack(hPack).m_dicValue[sKey] = sValue;
        }

        //  获取通讯包名称
        public static string GetNameEx(IntPtr hPack)
        {
            return GetPack(hPack).m_sName;
        }

        //  释放通讯包
        public static void DestroyCyretixPack(IntPtr hPack)
        {
            // After Free the pointer must not reach GetPack again.
            GCHandle.FromIntPtr(hPack).Free();
        }

        //  由句柄取通讯包
        private static CyretixPack GetPack(IntPtr hPack)
        {
            return (CyretixPack)GCHandle.FromIntPtr(hPack).Target;
        }
    }
}
