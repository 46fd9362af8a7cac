/*
 * Reads and writes an XML property list: the root dict becomes this dictionary, and nested dict
 * elements become child PList objects. Load parses the file and checks that the root is plist with
 * a dict as its first child. It then clears the dictionary and fills it through Read, which
 * recurses into nested dicts. Save wraps the output of ToElement, which maps the same value types
 * back to elements, in a plist element. Clone copies nested PLists so the copy can be edited
 * without touching the original.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace BaseLibrary.Common
{
    /// <summary>
    /// XMLプロパティリスト(plist)の dict
    /// </summary>
    /// <remarks>
    /// <para>dict ↔ PList、string ↔ string、integer ↔ int、real ↔ double、true/false ↔ bool</para>
    /// </remarks>
    public class PList : Dictionary<string, dynamic>, ICloneable
    {
        #region Method

        /// <summary>
        /// プロパティリストを読み込む
        /// </summary>
        /// <param name="path">ファイルのパス</param>
        /// <returns>プロパティリストでなければ false</returns>
        public bool Load(string path)
        {
            // A malformed document, an integer that overflows int, a number in a bad format or an
            // unsupported element type makes Load return false instead of throwing.
            try
            {
                XDocument doc;
                // DTD processing is set to ignore, so the DOCTYPE line that plist files usually
                // carry is skipped rather than refused.
                using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    doc = XDocument.Load(reader);
                }
                XElement dict = doc.Root.Elements().FirstOrDefault();
                if (doc.Root.Name != "plist" || dict == null || dict.Name != "dict")
                {
                    return false;
                }
                this.Clear();
                this.Read(dict);
                return true;
            }
            catch (Exception e) when (e is XmlException || e is FormatException || e is OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// プロパティリストを書き込む
        /// </summary>
        /// <param name="path">ファイルのパス</param>
        public void Save(string path)
        {
            new XDocument(new XElement("plist", new XAttribute("version", "1.0"), this.ToElement())).Save(path);
        }

        /// <summary>
        /// 入れ子の dict まで複製する
        /// </summary>
        public object Clone()
        {
            var copy = new PList();
            foreach (var pair in this)
            {
                // Only nested PList values are copied; strings, numbers and bools go into the copy
                // as they are.
                copy.Add(pair.Key, pair.Value is PList ? ((PList)pair.Value).Clone() : pair.Value);
            }
            return copy;
        }

        /// <summary>
        /// dict 要素の key と値の組を読む
        /// </summary>
        private void Read(XElement dict)
        {
            foreach (XElement key in dict.Elements("key"))
            {
                // Each key is paired with the element right after it, so
                // <key>Width</key><integer>210</integer> adds Width = 210.
                XElement value = key.ElementsAfterSelf().First();
                switch (value.Name.LocalName)
                {
                    case "dict":
                        var child = new PList();
                        child.Read(value);
                        this.Add(key.Value, child);
                        break;
                    case "string":
                        this.Add(key.Value, value.Value);
                        break;
                    case "integer":
                        // Numbers are parsed with the invariant culture, so a file reads the same
                        // under any locale.
                        this.Add(key.Value, int.Parse(value.Value, CultureInfo.InvariantCulture));
                        break;
                    case "real":
                        this.Add(key.Value, double.Parse(value.Value, CultureInfo.InvariantCulture));
                        break;
                    case "true":
                    case "false":
                        this.Add(key.Value, value.Name.LocalName == "true");
                        break;
                    default:
                        throw new XmlException("unsupported plist element: " + value.Name);
                }
            }
        }

        /// <summary>
        /// dict 要素を作る。値が null のキーは書かない(読み込むとキーがないので null に戻る)
        /// </summary>
        private XElement ToElement()
        {
            var dict = new XElement("dict");
            foreach (var pair in this.Where(p => p.Value != null))
            {
                dict.Add(new XElement("key", pair.Key));
                object value = pair.Value;
                if (value is PList)
                {
                    dict.Add(((PList)value).ToElement());
                }
                else if (value is bool)
                {
                    dict.Add(new XElement((bool)value ? "true" : "false"));
                }
                else
                {
                    // Any value that is not an int or a double is written as a string element
                    // holding its text.
                    dict.Add(new XElement(value is int ? "integer" : value is double ? "real" : "string", value));
                }
            }
            return dict;
        }

        #endregion
    }
}
