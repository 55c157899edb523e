// Stand-in for XNA Framework 3.1: the content manager. XNA loads compiled .xnb files; here the
// assets are read from their plain sources beside the program: a texture from name.png, an
// effect from name.fx (its techniques, passes and parameters by name), a model from name.xml
// (no meshes, its Tag the file's asset), and any other type from name.xml in XNA's XML content
// format, read by reflection onto fields and properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        internal ContentManager() { }

        /// <summary>
        /// The folder of the assets, relative to the program's folder.
        /// </summary>
        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory ?? "", assetName);
                if (typeof(T) == typeof(Texture2D))
                    asset = Texture2D.FromFile(path + ".png");
                else if (typeof(T) == typeof(Effect))
                    asset = ReadEffect(File.ReadAllText(path + ".fx"));
                else if (typeof(T) == typeof(Model))
                    asset = new Model(ReadAsset(path + ".xml", null));
                else
                    asset = ReadAsset(path + ".xml", typeof(T));
                loaded[assetName] = asset;
            }
            return (T)asset;
        }

        /// <summary>
        /// The techniques (with their passes) and the parameters, the variables declared outside
        /// every block, that an HLSL effect file declares.
        /// </summary>
        internal static Effect ReadEffect(string source)
        {
            string text = Regex.Replace(source, @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);
            Effect effect = new Effect();

            StringBuilder statement = new StringBuilder();
            int depth = 0;
            foreach (char c in text)
            {
                if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
                {
                    // A function, struct or technique ends with its block; a variable such as
                    // "sampler s = sampler_state { ... };" ends at its semicolon.
                    if (--depth == 0 && Regex.IsMatch(statement.ToString(), @"^\s*(struct|technique)\b|\)"))
                        statement.Length = 0;
                }
                else if (depth == 0 && c == ';')
                {
                    Match m = Regex.Match(statement.ToString(), @"^\s*(?:(?:uniform|extern|shared)\s+)*(\w+)\s+(\w+)");
                    if (m.Success && m.Groups[1].Value != "static" && m.Groups[1].Value != "struct")
                        effect.Parameters.Add(m.Groups[2].Value);
                    statement.Length = 0;
                }
                else if (depth == 0)
                {
                    statement.Append(c);
                }
            }

            foreach (Match m in Regex.Matches(text, @"\b(technique|pass)\s+(\w+)"))
            {
                if (m.Groups[1].Value == "technique")
                    effect.Techniques.Add(new EffectTechnique(m.Groups[2].Value));
                else if (effect.Techniques.Count > 0)
                    effect.Techniques[effect.Techniques.Count - 1].Passes.Add(new EffectPass());
            }
            effect.CurrentTechnique = effect.Techniques.FirstOrDefault();
            return effect;
        }

        /// <summary>
        /// Reads the asset of an XNA XML content file as the given type, or as the type that its
        /// Asset element names when none is given.
        /// </summary>
        internal static object ReadAsset(string path, Type type)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            XmlElement asset = (XmlElement)document.DocumentElement.SelectSingleNode("Asset");
            if (type == null)
                type = FindType(asset.GetAttribute("Type"));
            return ReadValue(asset, type);
        }

        private static Type FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null)
                    return type;
            }
            throw new InvalidOperationException("No type " + name + " is loaded.");
        }

        private static object ReadValue(XmlElement element, Type type)
        {
            string text = element.InnerText.Trim();
            if (type == typeof(string))
                return element.InnerText;
            if (type.IsPrimitive)
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type == typeof(TimeSpan))
                return XmlConvert.ToTimeSpan(text);
            if (type == typeof(Matrix))
            {
                // Sixteen numbers, row after row.
                string[] numbers = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                object matrix = new Matrix();
                for (int i = 0; i < 16; i++)
                    typeof(Matrix).GetField("M" + (i / 4 + 1) + (i % 4 + 1)).SetValue(matrix, float.Parse(numbers[i], CultureInfo.InvariantCulture));
                return matrix;
            }

            object value = Activator.CreateInstance(type, true);
            IEnumerable<XmlElement> children = element.ChildNodes.OfType<XmlElement>();
            if (value is IDictionary)
            {
                Type[] types = type.GetGenericArguments();
                foreach (XmlElement item in children)
                    ((IDictionary)value).Add(ReadValue(item["Key"], types[0]), ReadValue(item["Value"], types[1]));
            }
            else if (value is IList)
            {
                Type itemType = type.GetGenericArguments()[0];
                foreach (XmlElement item in children)
                    ((IList)value).Add(ReadValue(item, itemType));
            }
            else
            {
                const BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                foreach (XmlElement child in children)
                {
                    FieldInfo field = type.GetField(child.Name, members);
                    PropertyInfo property = type.GetProperty(child.Name, members);
                    if (field != null)
                        field.SetValue(value, ReadValue(child, field.FieldType));
                    else if (property != null)
                        property.SetValue(value, ReadValue(child, property.PropertyType));
                    else
                        throw new InvalidOperationException(type.Name + " has no member " + child.Name + ".");
                }
            }
            return value;
        }
    }
}
