/*
 * Reads an ini text file into a map from section to key to trimmed value and answers string and
 * integer lookups from it, falling back to a default the caller passes. CreateFile has to run
 * first, and each call replaces whatever was read before. GetInt goes through GetString, so both
 * match sections and keys the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TaldeRio
{
    //  ini配置文件: section and key names match without regard to case, values are trimmed
    public class CyretixIniFile
    {
        private Dictionary<string, Dictionary<string, string>> m_dicSection =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        //  读取文件: a missing file reads as empty
        public void CreateFile(string sFile)
        {
            // Cleared before the existence check, so reading a missing file still drops the
            // sections from an earlier call.
            m_dicSection.Clear();
            if (!File.Exists(sFile)) return;

            Dictionary<string, string> dicKey = null;
            foreach (string sRaw in File.ReadAllLines(sFile))
            {
                string sLine = sRaw.Trim();
                if (sLine.StartsWith("[") && sLine.EndsWith("]"))
                {
                    string sSection = sLine.Substring(1, sLine.Length - 2).Trim();
                    // A header that appears again later reopens its existing section, and the new
                    // keys merge into it.
                    if (!m_dicSection.TryGetValue(sSection, out dicKey))
                    {
                        dicKey = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        m_dicSection[sSection] = dicKey;
                    }
                    continue;
                }

                // The first of two equal keys counts, as with Windows' ini reader.
                int iPos = sLine.IndexOf('=');
                // A line with no '=' or one starting with '=' (an empty key) is skipped, and so
                // are blank lines.
                if (dicKey == null || iPos <= 0) continue;
                string sKey = sLine.Substring(0, iPos).Trim();
                // Only the first '=' splits the line, so "a = b=c" stores key "a" with value
                // "b=c".
                if (!dicKey.ContainsKey(sKey)) dicKey[sKey] = sLine.Substring(iPos + 1).Trim();
            }
        }

        //  读取整数值
        public int GetInt(string sSection, string sKey, int iDefault)
        {
            int iValue;
            // A missing key passes null to TryParse, which fails, so iDefault comes back; " 6 "
            // was stored as "6" and parses to 6, while "6x" gives iDefault.
            return int.TryParse(GetString(sSection, sKey, null), out iValue) ? iValue : iDefault;
        }

        //  读取字符串值
        public string GetString(string sSection, string sKey, string sDefault)
        {
            Dictionary<string, string> dicKey;
            string sValue;
            if (m_dicSection.TryGetValue(sSection, out dicKey) && dicKey.TryGetValue(sKey, out sValue)) return sValue;
            return sDefault;
        }
    }
}
