/*
 * Keeps the list of schemas and converts it to and from an XML document whose root holds schema
 * elements, each with condition and script children, and scripts in turn hold condition and
 * directive children. Load builds every item through the Core methods with isUserAction false, so
 * reading a file never marks the configuration modified. Serialize walks the same tree in the same
 * order with the same attribute names, so a saved file loads back into the same structure. Tag ids
 * are written with ToString and read back with FullTagId.TryParse.
 */
using System.Xml;
using QUANOVAN.Soldario.TmsClient.HiLevel;
using QUANOVAN.Soldario.Util.Xml;

namespace TallaNix.Data
{
	/// <summary>
	/// The sections configuration of a server: its schemas, kept in an XML file with one element
	/// per schema, condition, script and directive.
	/// </summary>
	public class ServerModel
	{
		// ----------------------------------------------------------------------
		#region Properties

		private readonly SchemaCollection _schemaCollection = new SchemaCollection();

		public SchemaCollection SchemaCollection
		{
			get { return _schemaCollection; }
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Func

		public void Initialize()
		{
			// Load only appends schemas and does not clear the list itself, so this clearing is
			// what separates one load from the next.
			_schemaCollection.Clear();
		}

		public Schema AddSchema()
		{
			var result = new Schema();
			_schemaCollection.Add(result);
			// A new schema is flagged modified at once, while RemoveSchema leaves it to the caller
			// to say whether the change is a user action.
			result.IsModified = true;
			return result;
		}

		public void RemoveSchema(Schema schema, bool isUserAction)
		{
			_schemaCollection.Remove(schema);

			// A removal made by code rather than by the user leaves the modified state unchanged.
			if (!isUserAction)
			{
				return;
			}

			AppInfrastructure.Instance.SetModified();
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Load

		/// <summary>
		/// Runs with AppInfrastructure.InModelLoading set, so the setters store the values as
		/// they are; the tag names are looked up once everything is read.
		/// </summary>
		public void Load(string path)
		{
			// A null XmlResolver keeps the document from resolving a DTD or external entities
			// named in the file.
			var document = new XmlDocument { XmlResolver = null };
			document.Load(path);

			// Only the direct schema children of the root are read, and the name of the root
			// element is not checked.
			foreach (XmlNode schemaNode in document.DocumentElement.SelectNodes("schema"))
			{
				var schema = new Schema
				{
					DisplayName = XmlFns.ReadAttribute(schemaNode, "name"),
					ObservableValue = XmlFns.ReadAttribute(schemaNode, "observableValue", 0),
					TagId = ReadTagId(schemaNode),
					DelayInMsForObservable = XmlFns.ReadAttribute(schemaNode, "delayObservable", 0),
					DelayInMsForConditions = XmlFns.ReadAttribute(schemaNode, "delayConditions", 0),
					LogImportanceForSuccess = XmlFns.ReadAttribute(schemaNode, "logSuccess", LogImportance.Info),
					LogImportanceForError = XmlFns.ReadAttribute(schemaNode, "logError", LogImportance.Info),
					IsDisabled = XmlFns.ReadAttribute(schemaNode, "disabled", false),
				};
				// Called after the initializer, when TagId is already set.
				schema.UpdateTagInfo();

				foreach (XmlNode conditionNode in schemaNode.SelectNodes("condition"))
				{
					schema.AddConditionCore(ReadCondition(conditionNode), false);
				}

				foreach (XmlNode scriptNode in schemaNode.SelectNodes("script"))
				{
					var script = new Script { DisplayName = XmlFns.ReadAttribute(scriptNode, "name") };

					foreach (XmlNode conditionNode in scriptNode.SelectNodes("condition"))
					{
						script.AddConditionCore(ReadCondition(conditionNode), false);
					}

					foreach (XmlNode directiveNode in scriptNode.SelectNodes("directive"))
					{
						var directive = new Directive
						{
							DirectiveType = XmlFns.ReadAttribute(directiveNode, "type", DirectiveType.SwitchOn),
							TextValue = XmlFns.ReadAttribute(directiveNode, "value", null, true),
							TagId = ReadTagId(directiveNode),
							DelayInMs = XmlFns.ReadAttribute(directiveNode, "delay", 0),
						};
						directive.UpdateTagInfo();
						script.AddDirectiveCore(directive, false);
					}

					schema.AddScriptCore(script, false);
				}

				// The schema joins the list only after all its children have been read, so an
				// exception partway through keeps the earlier schemas but not this one.
				_schemaCollection.Add(schema);
			}
		}

		private static Condition ReadCondition(XmlNode node)
		{
			var condition = new Condition
			{
				OperationType = XmlFns.ReadAttribute(node, "type", ConditionOperationType.TsEq0),
				UsageType = XmlFns.ReadAttribute(node, "usage", ConditionUsageType.CheckOnStart),
				Value = XmlFns.ReadAttribute(node, "value", 0.0),
				TagId = ReadTagId(node),
				IsDisabled = XmlFns.ReadAttribute(node, "disabled", false),
			};
			condition.UpdateTagInfo();
			return condition;
		}

		private static FullTagId ReadTagId(XmlNode node)
		{
			FullTagId tagId;
			// A tag attribute that FullTagId.TryParse rejects gives FullTagId.Null rather than an
			// exception.
			if (!FullTagId.TryParse(XmlFns.ReadAttribute(node, "tag"), out tagId)) return FullTagId.Null;
			return tagId;
		}

		#endregion

		// ----------------------------------------------------------------------
		#region Serialize

		public void Serialize(string path)
		{
			var document = new XmlDocument();
			var root = document.AppendChild(document.CreateElement("sections"));

			foreach (var schema in _schemaCollection)
			{
				var schemaNode = AddNode(document, root, "schema");
				XmlFns.WriteAttribute(document, schemaNode, "name", schema.DisplayName);
				XmlFns.WriteAttribute(document, schemaNode, "observableValue", schema.ObservableValue);
				XmlFns.WriteAttribute(document, schemaNode, "tag", schema.TagId.ToString());
				XmlFns.WriteAttribute(document, schemaNode, "delayObservable", schema.DelayInMsForObservable);
				XmlFns.WriteAttribute(document, schemaNode, "delayConditions", schema.DelayInMsForConditions);
				XmlFns.WriteAttribute(document, schemaNode, "logSuccess", schema.LogImportanceForSuccess);
				XmlFns.WriteAttribute(document, schemaNode, "logError", schema.LogImportanceForError);
				XmlFns.WriteAttribute(document, schemaNode, "disabled", schema.IsDisabled);

				WriteConditions(document, schemaNode, schema);

				foreach (var script in schema.ScriptCollection)
				{
					var scriptNode = AddNode(document, schemaNode, "script");
					XmlFns.WriteAttribute(document, scriptNode, "name", script.DisplayName);

					WriteConditions(document, scriptNode, script);

					foreach (var directive in script.DirectiveCollection)
					{
						var directiveNode = AddNode(document, scriptNode, "directive");
						XmlFns.WriteAttribute(document, directiveNode, "type", directive.DirectiveType);
						XmlFns.WriteAttribute(document, directiveNode, "value", directive.TextValue);
						XmlFns.WriteAttribute(document, directiveNode, "tag", directive.TagId.ToString());
						XmlFns.WriteAttribute(document, directiveNode, "delay", directive.DelayInMs);
					}
				}
			}

			document.Save(path);
		}

		/// <summary>
		/// Takes IHaveConditions so that schema and script conditions share one element layout.
		/// </summary>
		private static void WriteConditions(XmlDocument document, XmlNode parentNode, IHaveConditions host)
		{
			foreach (var condition in host.ConditionCollection)
			{
				var conditionNode = AddNode(document, parentNode, "condition");
				XmlFns.WriteAttribute(document, conditionNode, "type", condition.OperationType);
				XmlFns.WriteAttribute(document, conditionNode, "usage", condition.UsageType);
				// The round-trip format with the invariant culture makes the written text
				// independent of the user's locale, for example 0.5 rather than 0,5, and keeps
				// every digit needed to parse back the same double.
				XmlFns.WriteAttribute(document, conditionNode, "value", condition.Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
				XmlFns.WriteAttribute(document, conditionNode, "tag", condition.TagId.ToString());
				XmlFns.WriteAttribute(document, conditionNode, "disabled", condition.IsDisabled);
			}
		}

		private static XmlNode AddNode(XmlDocument document, XmlNode parentNode, string name)
		{
			return parentNode.AppendChild(document.CreateElement(name));
		}

		#endregion
	}
}
