/*
 * Checks that every built level asset reads back exactly as its XML source describes. The list
 * Levels/Levels and each level it names, plus UI/MainMenu, are loaded through ContentManager, so
 * the game's own readers run. Each one is then compared with a value that Parse builds from the
 * source XML. Parse takes the runtime type's public fields as the schema and maps each field to a
 * child element of the same name. Same then walks the two values side by side and fails with a
 * path such as "Levels/Level1.Startups[2].X" at the first difference.
 */
namespace Bubbles.Tests
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Xunit;

    /// <summary>
    /// Loads the built level list and levels through the game's own readers and compares every
    /// field with the XML sources in Content/. Non-texture assets need no graphics device, so an
    /// empty service container serves.
    /// </summary>
    public class ContentTests
    {
        /// <summary>
        /// Strings the writers flag as present; absent ones stay null, other absent strings read
        /// back empty.
        /// </summary>
        private static readonly string[] OptionalStrings = { "Foreground", "RuntimeClass", "SurfaceTexture" };

        [Fact]
        public void LevelsLoadAsTheirSourcesSay()
        {
            var content = new ContentManager(new GameServiceContainer(), Path.Combine(AppContext.BaseDirectory, "Content"));
            string sources = FindSources();

            var list = content.Load<LevelMetadata[]>("Levels/Levels");
            Same(Parse(Asset(sources, "Levels/Levels"), typeof(LevelMetadata[])), list, "Levels/Levels");
            // The list must hold at least eight entries.
            Assert.True(list.Length >= 8);

            // UI/MainMenu is not in the level list, so it is appended; every entry is loaded by
            // its Filename.
            foreach (string name in list.Select(m => m.Filename).Append("UI/MainMenu"))
            {
                Same(Parse(Asset(sources, name), typeof(LevelData)), content.Load<LevelData>(name), name);
            }
        }

        private static string FindSources()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs from the test binaries towards the root until a folder holds
            // Content/Content.mgcb; past the root, Parent is null and the throw ends the search.
            while (!File.Exists(Path.Combine(dir.FullName, "Content", "Content.mgcb")))
            {
                dir = dir.Parent ?? throw new DirectoryNotFoundException("Content/Content.mgcb");
            }
            return Path.Combine(dir.FullName, "Content");
        }

        private static XElement Asset(string sources, string name)
        {
            // The value sits in the Asset element under the document root.
            return XDocument.Load(Path.Combine(sources, name + ".xml")).Root.Element("Asset");
        }

        /// <summary>
        /// Builds the value the source describes, using the runtime type's fields as the schema.
        /// </summary>
        private static object Parse(XElement e, Type type, string field = null)
        {
            if (type.IsArray)
            {
                var element = type.GetElementType();
                // Vector2 arrays are written as one run of numbers in the element's text; other
                // arrays as one Item child per element. An absent element yields an empty array,
                // never null.
                var items = element == typeof(Vector2)
                    ? Pairs(e?.Value).Cast<object>().ToArray()
                    : (e?.Elements("Item") ?? Enumerable.Empty<XElement>()).Select(i => Parse(i, element)).ToArray();
                // The parsed items are object[]; Array.Copy unboxes them into an array of the real
                // element type, so a Vector2[] field can take the result.
                var array = Array.CreateInstance(element, items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (type == typeof(string))
            {
                // Strings are handled before the null check. A missing optional field gives null,
                // and any other missing string gives "". Array items pass no field name, so they
                // fall to "".
                return e?.Value ?? (OptionalStrings.Contains(field) ? null : string.Empty);
            }
            if (e == null)
            {
                // A missing value-type element gives the type's default, such as 0, false or
                // Vector2.Zero.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            string text = e.Value.Trim();
            if (type == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
            // XmlConvert reads the XML forms, so a bool may be "true" or "1" and a TimeSpan an ISO
            // 8601 duration such as "PT1.5S".
            if (type == typeof(bool)) return XmlConvert.ToBoolean(text);
            if (type == typeof(TimeSpan)) return XmlConvert.ToTimeSpan(text);
            if (type == typeof(Vector2)) return Pairs(text)[0];
            if (type == typeof(Color))
            {
                // The hex text is read as ARGB, with alpha in the top byte. For example,
                // "FF102030" gives R 0x10, G 0x20, B 0x30 and A 0xFF.
                uint argb = uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return new Color((int)(argb >> 16 & 0xFF), (int)(argb >> 8 & 0xFF), (int)(argb & 0xFF), (int)(argb >> 24));
            }

            object value = Activator.CreateInstance(type);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Any other type needs a parameterless constructor. Each public field is parsed
                // recursively from the child element named after it, and the field name is passed
                // on for the optional-string rule.
                f.SetValue(value, Parse(e.Element(f.Name), f.FieldType, f.Name));
            }
            return value;
        }

        private static Vector2[] Pairs(string text)
        {
            // Splits on any whitespace and pairs the numbers in order. "1 2 3 4 5" gives (1,2) and
            // (3,4); an odd last number is dropped.
            float[] n = (text ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return Enumerable.Range(0, n.Length / 2).Select(i => new Vector2(n[2 * i], n[2 * i + 1])).ToArray();
        }

        /// <summary>
        /// Compares field by field, naming the path of the first difference.
        /// </summary>
        private static void Same(object expected, object actual, string path)
        {
            if (expected is Array a)
            {
                var b = Assert.IsAssignableFrom<Array>(actual);
                // Arrays must match in length before the elements are compared one by one.
                Assert.True(a.Length == b.Length, path + ": length");
                for (int i = 0; i < a.Length; i++)
                {
                    Same(a.GetValue(i), b.GetValue(i), path + "[" + i + "]");
                }
            }
            else if (expected != null && !expected.GetType().IsPrimitive && expected.GetType().Namespace != "System" &&
                     expected.GetType().Namespace != "Microsoft.Xna.Framework")
            {
                // The game's own structs and classes are compared field by field, recursively.
                foreach (FieldInfo f in expected.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    Same(f.GetValue(expected), f.GetValue(actual), path + "." + f.Name);
                }
            }
            else
            {
                // Primitives, System types such as string and TimeSpan, and XNA types such as
                // Vector2 and Color are compared with Equals.
                Assert.True(Equals(expected, actual), path + ": expected " + (expected ?? "null") + ", got " + (actual ?? "null"));
            }
        }
    }
}
