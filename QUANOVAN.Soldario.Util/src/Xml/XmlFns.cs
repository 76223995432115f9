/*
 * Helpers for reading and writing values in an XmlDocument, plus the string and object conversions
 * the typed reads rely on. Writers either append a new child each time (the Add methods) or reuse
 * the first child with that name (the Write methods, through CreateOrGetElement); values live as
 * element text or in a "value" attribute, optionally beside an "active" attribute of 1 or 0. Typed
 * overloads turn values into strings with Convert.ToString and read them back through TryParse,
 * which gives false and a default for missing, empty or unparseable text. Numbers and dates are
 * parsed with the invariant culture first and the current culture as fallback.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace QUANOVAN.Soldario.Util.Xml
{
    public static class XmlFns
    {
        /// <summary>
        /// GetElementsByTagName searches the whole document, not one parent, and the first match in
        /// document order is returned; null when none matches.
        /// </summary>
        public static XmlNode FindFirstElement(XmlDocument pDoc, string pElementName)
        {
            XmlNodeList elementsByElementName = pDoc.GetElementsByTagName(pElementName);
            if (elementsByElementName != null && elementsByElementName.Count > 0)
            {
                return elementsByElementName[0];
            }
            return null;
        }

        public static XmlNode FindElement(XmlDocument pDoc, XmlNode pParentNode, string pElementName)
        {
            // Only the children of pParentNode are searched; pDoc is not used.
            return pParentNode.SelectSingleNode(pElementName);
        }

        /// <summary>
        /// Always appends a new child, even when one with the same name exists; WriteElement reuses
        /// the existing one instead.
        /// </summary>
        public static XmlNode AddElement(XmlDocument pDoc, XmlNode pParentNode, string pValueName, string pValue)
        {
            XmlNode valueNode = pDoc.CreateElement(pValueName);
            pParentNode.AppendChild(valueNode);
            valueNode.InnerText = pValue;
            return valueNode;
        }

        public static XmlNode AddElement<TValue>(XmlDocument pDoc, XmlNode pParentNode, string pValueName, TValue pValue)
        {
            // Convert.ToString formats with the current culture and gives an empty string for
            // null, so 1.5 may be stored as "1,5"; reading it back through TryParse still yields
            // 1.5 because ParseDoubleEx falls back to the current culture.
            string stringValue = Convert.ToString(pValue);
            return AddElement(pDoc, pParentNode, pValueName, stringValue);
        }

        public static XmlNode CreateOrGetElement(XmlDocument pDoc, XmlNode pParentNode, string pElementName)
        {
            // A child of pParentNode with this name is reused, else a new one is appended there.
            XmlNode valueNode = pParentNode.SelectSingleNode(pElementName);
            if (valueNode == null)
            {
                valueNode = pDoc.CreateElement(pElementName);
                pParentNode.AppendChild(valueNode);
            }
            return valueNode;
        }

        public static XmlNode WriteElement(XmlDocument pDoc, XmlNode pParentNode, string pValueName, string pValue)
        {
            XmlNode valueNode = CreateOrGetElement(pDoc, pParentNode, pValueName);
            // Setting InnerText replaces all children of the element with a single text node.
            valueNode.InnerText = pValue;
            return valueNode;
        }

        public static XmlNode WriteElement<TValue>(XmlDocument pDoc, XmlNode pParentNode, string pValueName, TValue pValue)
        {
            string stringValue = Convert.ToString(pValue);
            return WriteElement(pDoc, pParentNode, pValueName, stringValue);
        }

        public static void AddAttributeToNode(XmlDocument xmlDoc, XmlNode node, string attributeName, string attributeValue)
        {
            // An attribute that already exists is left unchanged; WriteAttribute is the path that
            // overwrites.
            if (node.Attributes[attributeName] != null)
            {
                return;
            }
            XmlAttribute att = xmlDoc.CreateAttribute(attributeName);
            att.Value = attributeValue;
            node.Attributes.Append(att);
        }

        public static void WriteAttribute(XmlDocument pDoc, XmlNode pNode, string pAttributeName, string pValue)
        {
            // A null node is ignored; otherwise the attribute is created or its value overwritten.
            if (pNode == null) return;
            XmlNode attributeValueNode = pNode.Attributes.GetNamedItem(pAttributeName);
            if (attributeValueNode == null)
            {
                AddAttributeToNode(pDoc, pNode, pAttributeName, pValue);
                return;
            }
            attributeValueNode.Value = pValue;
        }

        public static void WriteAttribute<TValue>(XmlDocument pDoc, XmlNode pNode, string pAttributeName, TValue pValue)
        {
            string stringValue = Convert.ToString(pValue);
            WriteAttribute(pDoc, pNode, pAttributeName, stringValue);
        }

        public static string ReadElement(XmlNode pNode)
        {
            if (pNode == null) return null;
            // InnerText joins the text of all descendants, so nested child elements are read as
            // one string.
            return pNode.InnerText;
        }

        public static bool ReadElement<TValue>(XmlNode pNode, out TValue pValue)
        {
            // Null or empty text makes TryParse return false with pValue at default.
            return TryParse(ReadElement(pNode), out pValue);
        }

        public static TValue ReadElement<TValue>(XmlNode pNode)
        {
            // On failure result is default(TValue), e.g. 0 for int, so a missing element and a
            // stored 0 look the same; the overload with pDefaultValue lets the caller choose the
            // fallback.
            TValue result;
            ReadElement(pNode, out result);
            return result;
        }

        public static TValue ReadElement<TValue>(XmlNode pNode, TValue pDefaultValue)
        {
            TValue result;
            // pDefaultValue covers a missing node, empty text and text that does not parse alike.
            if (!ReadElement(pNode, out result)) return pDefaultValue;
            return result;
        }

        public static string ReadAttribute(XmlNode node, string attributeName, string defValue, bool isEmptyAsDefault)
        {
            string value;
            // isEmptyAsDefault is the empty ban: with true, an attribute set to "" returns
            // defValue; with false, it returns "".
            if (TryReadAttribute(node, attributeName, out value, isEmptyAsDefault)) return value;
            return defValue;
        }

        public static bool TryReadAttribute(XmlNode node, string attributeName, out string value, bool isEmptyBan)
        {
            // value stays null on every false result except the empty ban, where it holds the
            // empty string.
            value = null;
            if (node == null) return false;
            // Non-element nodes such as text nodes have no Attributes collection, so they read as
            // missing.
            if (node.Attributes == null) return false;
            XmlNode attributeValueNode = node.Attributes.GetNamedItem(attributeName);
            if (attributeValueNode == null) return false;
            value = attributeValueNode.Value;

            if (value == null)
            {
                return false;
            }

            if (isEmptyBan && value == string.Empty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the generic reads, a present but empty attribute returns "" here, while a missing
        /// one returns null.
        /// </summary>
        public static string ReadAttribute(XmlNode pNode, string attributeName)
        {
            if (pNode == null)
            {
                return null;
            }

            if (pNode.Attributes == null)
            {
                return null;
            }

            XmlNode attributeValueNode = pNode.Attributes.GetNamedItem(attributeName);
            if (attributeValueNode == null)
            {
                return null;
            }

            return attributeValueNode.Value;
        }


        public static TValue ReadAttribute<TValue>(XmlNode pNode, string attributeName)
        {
            TValue result;
            // The bool result is dropped, so a missing, empty or unparseable attribute gives
            // default(TValue).
            TryReadAttribute(pNode, attributeName, out result);
            return result;
        }

        public static TValue ReadAttribute<TValue>(XmlNode pNode, string attributeName, TValue pDefaultValue)
        {
            TValue result;
            // pDefaultValue is returned for a missing, empty or unparseable attribute.
            if (!TryReadAttribute(pNode, attributeName, out result)) return pDefaultValue;
            return result;
        }

        public static bool TryReadAttribute<TValue>(XmlNode pNode, string pAttributeName, out TValue pValue)
        {
            string rawValue = ReadAttribute(pNode, pAttributeName);
            // An empty attribute counts as missing here, before any parsing.
            if (string.IsNullOrEmpty(rawValue))
            {
                pValue = default(TValue);
                return false;
            }
            return TryParse(rawValue, out pValue);
        }

        public static void WriteActiveFlag(XmlDocument pDoc, XmlNode pNode, bool pActive)
        {
            // Stored as "1" or "0", which ReadActiveFlag and the active-value getters read back as
            // an int through DbValueConvert.ToInt.
            WriteAttribute(pDoc, pNode, "active", pActive ? "1" : "0");
        }

        public static bool ReadActiveFlag(XmlNode pNode)
        {
            // A missing active attribute, or one DbValueConvert.ToInt turns into 0, means
            // inactive; any nonzero result means active.
            if (pNode.Attributes["active"] != null)
            {
                if (DbValueConvert.ToInt(pNode.Attributes["active"].Value, 0) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get value of pAttributeName if pNode is active, otherwise return null
        /// </summary>
        public static string GetActiveAttributeValue(XmlNode pNode, string pAttributeName)
        {
            // The node must carry an active attribute that converts to nonzero; an inactive node
            // returns null even when the requested attribute exists.
            if (pNode == null) return null;
            if (pNode.Attributes["active"] == null) return null;
            if (DbValueConvert.ToInt(pNode.Attributes["active"].Value, 0) == 0) return null;
            XmlNode attributeValueNode = pNode.Attributes.GetNamedItem(pAttributeName);
            if (attributeValueNode == null) return null;
            return attributeValueNode.Value;
        }


        public static string GetActiveElementValue(XmlNode pNode)
        {
            // Same active rule as GetActiveAttributeValue, but the element's text is returned.
            if (pNode == null) return null;
            if (pNode.Attributes["active"] == null) return null;
            if (DbValueConvert.ToInt(pNode.Attributes["active"].Value, 0) == 0) return null;
            return pNode.InnerText;
        }

        public static bool TryGetActiveAttributeValue<TValue>(XmlNode pNode, string pAttributeName, out TValue pValue)
        {
            // An inactive node yields null, which TryParse rejects, so the result is false with
            // pValue at default.
            return TryParse(GetActiveAttributeValue(pNode, pAttributeName), out pValue);
        }

        public static bool TryGetActiveElementValue<TValue>(XmlNode pNode, out TValue pValue)
        {
            return TryParse(GetActiveElementValue(pNode), out pValue);
        }

        public static bool TryGetActiveElementValue(XmlNode pNode, out bool pValue)
        {
            // With an out bool or out int argument, overload resolution picks these non-generic
            // overloads over the generic one; they return true for any non-empty text and leave
            // the conversion and its fallback to DbValueConvert instead of rejecting text that
            // does not parse.
            string stringValue = GetActiveElementValue(pNode);
            if (string.IsNullOrEmpty(stringValue))
            {
                pValue = false;
                return false;
            }
            pValue = DbValueConvert.ToBool(stringValue, false);
            return true;
        }
        public static bool TryGetActiveElementValue(XmlNode pNode, out int pValue)
        {
            string stringValue = GetActiveElementValue(pNode);
            if (string.IsNullOrEmpty(stringValue))
            {
                pValue = 0;
                return false;
            }
            pValue = DbValueConvert.ToInt(stringValue, 0);
            return true;
        }

        public static XmlNode AddValue(XmlDocument pDoc, XmlNode pParentNode, string pValueName, string pValue)
        {
            // The value goes into a "value" attribute, not the element text, which is where
            // ReadValue looks for it.
            XmlNode valueNode = pDoc.CreateElement(pValueName);
            pParentNode.AppendChild(valueNode);
            WriteAttribute(pDoc, valueNode, "value", pValue);
            return valueNode;
        }

        public static XmlNode AddValue<TValue>(XmlDocument pDoc, XmlNode pParentNode, string pValueName, TValue pValue)
        {
            string stringValue = Convert.ToString(pValue);
            return AddValue(pDoc, pParentNode, pValueName, stringValue);
        }

        public static XmlNode AddValueAndFlag(XmlDocument pDoc, XmlNode pParentNode, string pValueName, string pValue, bool pActive)
        {
            XmlNode valueNode = pDoc.CreateElement(pValueName);
            pParentNode.AppendChild(valueNode);
            // The flag is written before the value, so active comes first among the attributes.
            WriteActiveFlag(pDoc, valueNode, pActive);
            WriteAttribute(pDoc, valueNode, "value", pValue);
            return valueNode;
        }

        public static XmlNode AddValueAndFlag<TValue>(XmlDocument pDoc, XmlNode pParentNode, string pValueName, TValue pValue, bool pActive)
        {
            string stringValue = Convert.ToString(pValue);
            return AddValueAndFlag(pDoc, pParentNode, pValueName, stringValue, pActive);
        }

        public static XmlNode WriteValue(XmlDocument pDoc, XmlNode pParentNode, string pValueName, string pValue)
        {
            // Reuses the child of pParentNode with this name and overwrites its value attribute.
            XmlNode valueNode = CreateOrGetElement(pDoc, pParentNode, pValueName);
            WriteAttribute(pDoc, valueNode, "value", pValue);
            return valueNode;
        }

        public static XmlNode WriteValue<TValue>(XmlDocument pDoc, XmlNode pParentNode, string pValueName, TValue pValue)
        {
            string stringValue = Convert.ToString(pValue);
            return WriteValue(pDoc, pParentNode, pValueName, stringValue);
        }

        public static bool ReadValue(XmlDocument pDoc, XmlNode pParentNode, string pValueName, out XmlNode pValueNode, out string pValue)
        {
            // Only the first child with this name is read, the same one WriteValue reuses.
            pValueNode = FindElement(pDoc, pParentNode, pValueName);
            if (pValueNode == null)
            {
                pValue = null;
                return false;
            }

            // True means only that the element exists; pValue is null when it has no value
            // attribute.
            pValue = ReadAttribute(pValueNode, "value");
            return true;
        }

        public static bool ReadValue<TValue>(XmlDocument pDoc, XmlNode pParentNode, string pValueName, out XmlNode pValueNode, out TValue pValue)
        {
            string stringValue;
            if (!ReadValue(pDoc, pParentNode, pValueName, out pValueNode, out stringValue))
            {
                pValue = default(TValue);
                return false;
            }
            // Here the result also requires the text to parse; pValueNode is still set when
            // parsing fails.
            return TryParse(stringValue, out pValue);
        }

        public static string ReadValue(XmlDocument pDoc, XmlNode pParentNode, string pValueName)
        {
            string value;
            XmlNode node;
            // The found flag is ignored, so null comes back both for a missing element and for a
            // missing value attribute.
            ReadValue(pDoc, pParentNode, pValueName, out node, out value);
            return value;
        }

        public static TValue ReadValue<TValue>(XmlDocument pDoc, XmlNode pParentNode, string pValueName)
        {
            TValue value;
            XmlNode node;
            // A missing element and an unparseable value both give default(TValue).
            ReadValue(pDoc, pParentNode, pValueName, out node, out value);
            return value;
        }

        public static bool ReadValueAndFlag(XmlDocument pDoc, XmlNode pParentNode, string pValueName, out XmlNode pValueNode, out string pValue, out bool pActive)
        {
            pValueNode = FindElement(pDoc, pParentNode, pValueName);
            if (pValueNode == null)
            {
                pValue = null;
                pActive = false;
                return false;
            }

            pValue = ReadAttribute(pValueNode, "value");
            // pActive follows ReadActiveFlag, so a missing active attribute reads as false while
            // the method still returns true.
            pActive = ReadActiveFlag(pValueNode);
            return true;
        }

        public static bool ReadValueAndFlag<TValue>(XmlDocument pDoc, XmlNode pParentNode, string pValueName, out XmlNode pValueNode, out TValue pValue, out bool pActive)
        {
            string stringValue;
            if (!ReadValueAndFlag(pDoc, pParentNode, pValueName, out pValueNode, out stringValue, out pActive))
            {
                pValue = default(TValue);
                return false;
            }
            // A parse failure returns false even though the element was found and pActive is
            // already set.
            return TryParse(stringValue, out pValue);
        }

        public static XmlNode CreateOrGetFieldNodeByName(XmlDocument xmlDoc, string columnName, XmlNode fieldRoot)
        {
            // As in CreateOrGetElement, only the children of fieldRoot are searched.
            XmlNode node = fieldRoot.SelectSingleNode(string.Format("field[@name = '{0}']", columnName));
            // When none is found, a new field element whose name attribute is columnName is
            // appended, so a second call with the same name returns that element.
            if (node == null)
            {
                XmlElement element = xmlDoc.CreateElement("field");
                XmlAttribute attr = xmlDoc.CreateAttribute("name");
                attr.Value = columnName;
                element.Attributes.Append(attr);
                fieldRoot.AppendChild(element);
                node = element;
            }
            return node;
        }

        public static string IndentXMLString_SAMPLE(string xml)
        {
            // Does the same as IndentXMLString(string): parse, write with indentation into a
            // UTF-16 memory stream, then read the stream back as text.
            MemoryStream mStream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(mStream, Encoding.Unicode);
            XmlDocument document = new XmlDocument();

            // Load the XmlDocument with the XML.
            document.LoadXml(xml);

            writer.Formatting = Formatting.Indented;

            // Write the XML into a formatting XmlTextWriter
            document.WriteContentTo(writer);
            // Flush pushes buffered output into the stream before it is rewound and read; without
            // it the returned text could be cut short.
            writer.Flush();

            // Have to rewind the MemoryStream in order to read
            // its contents.
            mStream.Position = 0;

            // Read MemoryStream contents into a StreamReader.
            StreamReader sReader = new StreamReader(mStream);

            // Extract the text from the StreamReader.
            string formattedXml = sReader.ReadToEnd();
            return formattedXml;
        }

        public static string IndentXMLString(XmlDocument pDoc)
        {
            MemoryStream mStream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(mStream, Encoding.Unicode);

            writer.Formatting = Formatting.Indented;

            // Write the XML into a formatting XmlTextWriter
            pDoc.WriteContentTo(writer);
            writer.Flush();

            // Have to rewind the MemoryStream in order to read
            // its contents.
            mStream.Position = 0;

            // Read MemoryStream contents into a StreamReader.
            StreamReader sReader = new StreamReader(mStream);

            // Extract the text from the StreamReader.
            string formattedXml = sReader.ReadToEnd();
            return formattedXml;
        }

        public static string IndentXMLString(string xml)
        {
            XmlDocument document = new XmlDocument();
            // LoadXml throws XmlException on text that is not well-formed XML; it is not caught
            // here.
            document.LoadXml(xml);
            return IndentXMLString(document);
        }

        public static void IndentXmlDocument(XmlDocument pDoc)
        {
            // The document is reparsed from its own indented text; LoadXml replaces all its nodes,
            // so XmlNode references taken before this call no longer belong to pDoc.
            string xml = IndentXMLString(pDoc);
            pDoc.LoadXml(xml);
        }

        public static bool TryParse(string text, Type conversionType, out object outValue)
        {
            outValue = null;
            // Null or empty text is always a failed parse, whatever the target type.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            TypeConverter converter;
            if (conversionType.IsEnum)
            {
                try
                {
                    // Enum.Parse is case-sensitive and accepts a member name, a comma-separated
                    // list or a number; IsDefined then rejects numbers and combinations with no
                    // single named member, e.g. "99" parses but returns false with outValue left
                    // holding the value 99.
                    outValue = Enum.Parse(conversionType, text);
                    return Enum.IsDefined(conversionType, outValue);
                }
                catch (Exception)
                {
                }
            }
            else try
            {
                // Byte, SByte and Char have no case below and go to the TypeConverter default
                // branch.
                switch (Type.GetTypeCode(conversionType))
                {
                    case TypeCode.String:
                        outValue = text;
                        return true;
                    case TypeCode.Boolean:
                        // Only the text DbValueConvert.ToBool lists (t, f, true, false, 1 or 0, in
                        // any case) is read; other text gives false.
                        outValue = DbValueConvert.ToBool(text, false);
                        // For text outside that list outValue is still set to false, but the false
                        // return makes the generic caller replace it with default.
                        return Array.IndexOf(new[] { "t", "f", "true", "false", "1", "0" }, text.Trim().ToLowerInvariant()) >= 0;
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                        // The text is parsed as the integer type itself; text that does not parse,
                        // or a value that does not fit, e.g. a negative number for UInt32, gives
                        // false below.
                        outValue = Convert.ChangeType(text, conversionType);
                        return true;
                    case TypeCode.Decimal:
                        // The Ex parsers throw FormatException when both invariant and current
                        // culture fail, and that gives false below.
                        outValue = ParseDecimalEx(text);
                        return true;
                    case TypeCode.Single:
                        outValue = ParseSingleEx(text);
                        return true;
                    case TypeCode.Double:
                        outValue = ParseDoubleEx(text);
                        return true;
                    default:
                        // DateTime, Guid and other non-primitive types end here; ConvertFromString
                        // throws on text it cannot convert, and that gives false below.
                        converter = TypeDescriptor.GetConverter(conversionType);
                        if (converter != null)
                        {
                            outValue = converter.ConvertFromString(text);
                            return true;
                        }
                        else
                        {
                            outValue = Convert.ChangeType(text, conversionType);
                            return true;
                        }
                }
            }
            catch (Exception)
            {
                // Any conversion exception lands here and clears outValue before the false result.
                outValue = null;
            }

            return false;
        }

        public static bool TryParse<TValue>(string text, out TValue outValue)
        {
            object convertValue;
            if (TryParse(text, typeof(TValue), out convertValue))
            {
                outValue = (TValue)convertValue;
                return true;
            }

            outValue = default(TValue);
            return false;
        }

        public static bool TryConvert<TValue>(string text, out TValue outValue)
        {
            // Only forwards to TryParse<TValue>.
            return TryParse(text, out outValue);
        }

        public static int ToInt(string text, int defaultValue)
        {
            int d;
            // int.TryParse uses integer style and the current culture, so null, "1.5" and values
            // beyond the int range give defaultValue.
            if (!int.TryParse(text, out d))
            {
                return defaultValue;
            }
            return d;
        }

        public static bool DigitToBool(string text, bool defaultValue)
        {
            int d;
            if (!int.TryParse(text, out d))
            {
                return defaultValue;
            }
            // Any nonzero integer is true, e.g. "2" and "-1"; text such as "true" is not a number
            // and gives defaultValue.
            return d != 0;
        }

        public static TValue Parse<TValue>(string text, TValue defValue)
        {
            TValue value;
            // defValue covers a false result, so text that does not parse gives defValue.
            if (!TryParse(text, out value)) return defValue;
            return value;
        }

        public static bool TryChangeType(object inValue, Type conversionType, out object outValue)
        {
            outValue = null;
            if (inValue == null)
            {
                return false;
            }
            // A string target takes the object's own ToString, so numbers are formatted with the
            // current culture and never parsed.
            if (conversionType == typeof(string))
            {
                outValue = inValue.ToString();
                return true;
            }
            string text = inValue as string;
            if (text != null)
            {
                // String input goes through TryParse, so empty text fails and invariant-first
                // number parsing applies.
                return TryParse(text, conversionType, out outValue);
            }

            // Other inputs use Convert.ChangeType, whose exceptions propagate to the caller;
            // floating values converted to integers are rounded to even, e.g. 2.5 becomes 2 and
            // 3.5 becomes 4.
            outValue = Convert.ChangeType(inValue, conversionType);
            return true;
        }

        public static bool TryChangeType<TValue>(object inValue, out TValue outValue)
        {
            object convertValue;
            if (TryChangeType(inValue, typeof(TValue), out convertValue))
            {
                outValue = (TValue)convertValue;
                return true;
            }

            outValue = default(TValue);
            return false;
        }

        public static object ChangeType(object inValue, Type conversionType, object defValue)
        {
            object convertValue;

            // A null inValue or a string that does not parse returns defValue.
            if (!TryChangeType(inValue, conversionType, out convertValue))
                return defValue;

            return convertValue;
        }

        public static TValue ChangeType<TValue>(object inValue, TValue defValue)
        {
            object convertValue;

            if (!TryChangeType(inValue, typeof(TValue), out convertValue))
                return defValue;

            return (TValue)convertValue;
        }

        public static decimal ParseDecimalEx(string text)
        {
            // Null or empty text yields zero instead of a FormatException.
            if (string.IsNullOrEmpty(text))
                return decimal.Zero;

            try
            {
                // Invariant culture is tried first so text with a dot decimal separator parses the
                // same on every machine; Float style allows no thousands separator, so "1,5" is
                // left to the current culture, the fallback, whose exception propagates if it also
                // fails.
                return decimal.Parse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
            }
            catch (Exception)
            {
                // NumberStyles.Number allows group separators, which the invariant Float attempt
                // did not, e.g. "1.234,5" fails there and, under a culture with comma decimals and
                // dot groups, yields 1234.5.
                return decimal.Parse(text, NumberStyles.Number, NumberFormatInfo.CurrentInfo);
            }
        }

        public static float ParseSingle(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0.0f;
            }
            // Invariant culture only, so a comma decimal such as "1,5" throws FormatException
            // here; ParseSingleEx adds the current-culture retry.
            return float.Parse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
        }

        public static float ParseSingleEx(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0.0f;
            }

            try
            {
                return float.Parse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
            }
            catch (Exception)
            {
                // Both attempts use Float style, which has no group separators, unlike the decimal
                // fallback; when the current culture fails too, its exception goes to the caller.
                return float.Parse(text, NumberStyles.Float, NumberFormatInfo.CurrentInfo);
            }
        }

        public static double ParseDouble(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0.0;
            }
            // Like ParseSingle, invariant only, and it throws on text it cannot read.
            return double.Parse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
        }

        public static double ParseDoubleEx(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0.0;
            }
            try
            {
                return double.Parse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
            }
            catch (Exception)
            {
                // Same order as ParseSingleEx; an exception escapes when the current culture fails
                // as well.
                return double.Parse(text, NumberStyles.Float, NumberFormatInfo.CurrentInfo);
            }
        }

        public static double ToDouble(string text, double defaultValue)
        {
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }
            // Same two attempts as ParseDoubleEx, but every failure ends in defaultValue instead
            // of an exception.
            try
            {
                return double.Parse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
            }
            catch (Exception)
            {
                try
                {
                    return double.Parse(text, NumberStyles.Float, NumberFormatInfo.CurrentInfo);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        public static float? ParseNullableSingle(string text)
        {
            try
            {
                // null gives null while an empty string gives 0, because ParseSingle reads empty
                // text as zero; text that does not parse also gives null.
                if (text == null) return null;
                return ParseSingle(text);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static float? ParseNullableSingleEx(string text)
        {
            try
            {
                // Same mapping as ParseNullableSingle, with the current-culture retry of
                // ParseSingleEx before null is returned.
                if (text == null) return null;
                return ParseSingleEx(text);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string FormatDateTillSecond(DateTime value)
        {
            // The invariant "G" pattern is month/day/year with a 24-hour time to the second, so
            // fractions of a second are dropped.
            return value.ToString("G", CultureInfo.InvariantCulture);
        }

        public static DateTime? ParseDateTime(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            DateTime? result;
            try
            {
                // Invariant parsing reads an ambiguous numeric date month first; the current
                // culture is tried only when that throws, and its own FormatException goes to the
                // caller.
                result = DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                result = DateTime.Parse(text, CultureInfo.CurrentCulture);
            }
            return result;
        }

        public static void SetAttributeIfAny(XmlElement element, string name, string value)
        {
            // Null or empty values are skipped, so an attribute already on the element is neither
            // cleared nor removed; otherwise SetAttribute overwrites it.
            if (string.IsNullOrEmpty(value))
                return;
            element.SetAttribute(name, value);
        }
    }
}
