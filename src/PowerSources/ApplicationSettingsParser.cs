/*
 * Reads and writes an XML file of per-power-source settings and keeps them in memory, keyed by the
 * pair of power source code and product code. Load empties the map and walks the document, handing
 * each PowerSource element's subtree to ParseXmlPowerSourceNode. That method takes the codes from
 * the element's attributes and fills view groups, tuning keys and AdvancedUI settings through the
 * Read helpers. GetConfig returns the entry for a code pair, creating and storing an empty one
 * when none exists. Save writes every stored entry back in the same element layout that Load
 * reads.
 */
using System;
using System.Collections.Generic;

using System.Xml;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
	internal class ApplicationSettingsParser
	{
		/// <summary>
		/// Holds one entry per CreateHashKey string; Load clears it first, so entries from an
		/// earlier file never survive a reload.
		/// </summary>
		Dictionary<string, PowerSourceApplicationSettings> _powerSourceAppSettingsFromIdString;

		public ApplicationSettingsParser()
		{
			_powerSourceAppSettingsFromIdString = new Dictionary<string, PowerSourceApplicationSettings>();
		}

		/// <summary>
		/// Joins the two codes with an underscore, so codes 12 and 3 give "12_3"; the separator
		/// keeps 1 and 23 ("1_23") apart from 12 and 3.
		/// </summary>
		private string CreateHashKey(int powerSourceCode, int productCode)
		{
			return powerSourceCode.ToString() + "_" +  productCode.ToString();
		}

		/// <summary>
		/// Expects a subtree reader for one ViewGroup element and returns its name, read-only flag
		/// and sorted Key texts; any failure is logged and passed up, which ends the whole Load.
		/// </summary>
		private ViewGroup ReadViewGroup(XmlReader reader)
		{
			string key;
			try
			{
				ViewGroup viewGroup	= new ViewGroup();

				if (reader != null)
				{
					// Moves the fresh subtree reader onto the ViewGroup element itself, so the
					// attribute reads below see that element's attributes.
					reader.MoveToContent();

					// ReadOnly is set by the mere presence of the attribute, so ReadOnly="False"
					// also gives true; Save writes it only when true, which keeps the round trip
					// consistent.
					viewGroup.Name = reader.GetAttribute("name");
					
					// readonly flag
					//
					viewGroup.ReadOnly = (reader.GetAttribute("ReadOnly") != null);

					while (reader.Read())
					{
						// Element
						if (reader.NodeType == XmlNodeType.Element)
						{
							switch (reader.Name)
							{
								case "Key":
									// Takes the element's text content; Key elements at any depth
									// inside the group are collected.
									key = reader.ReadString();

									viewGroup.VisibleKeys.Add(key);
									break;
							}
						}
					}
					//
					viewGroup.VisibleKeys.Sort();
				}
				return viewGroup;
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.AW.Diagnostics.Debug.WriteLine(ex, this, "ReadViewGroup");
				throw ex;
			}
		}

		/// <summary>
		/// Collects the text of every Key element in a Tuning subtree and sorts it; a Tuning
		/// element with no keys gives an empty list.
		/// </summary>
		private List<string> ReadTuning(XmlReader reader)
		{
			string key;
			try
			{
				List<string> tuningKeys	= new List<string>();

				// Read the file
				if (reader != null)
				{
					reader.MoveToContent();

					while (reader.Read())
					{
						// Element
						if (reader.NodeType == XmlNodeType.Element)
						{
							switch (reader.Name)
							{
								case "Key":
									key = reader.ReadString();
									tuningKeys.Add(key);
									break;
							}
						}
					}
					//
					tuningKeys.Sort();
				}
				return tuningKeys;
			}
			catch (Exception ex)
			{
				Diagnostics.Debug.WriteLine(ex, this, "ReadTuning");
				throw ex;
			}
		}

		/// <summary>
		/// Turns each attribute of the AdvancedUI element into a Setting with that name, an empty
		/// title, the text value, kind Unknown and not visible; child elements are ignored.
		/// </summary>
		private Settings ReadSettings(XmlReader reader)
		{
			try
			{
				Settings settings = new Settings();

				// Read the file
				//
				if (reader != null)
				{
					reader.MoveToContent();

					for (int i = 0; i < reader.AttributeCount; i++)
					{
						// Positioning on the attribute by index makes reader.Name return that
						// attribute's name.
						reader.MoveToAttribute(i);
						settings.Add(new Setting(reader.Name, "", reader.GetAttribute(i), SettingsKind.Unknown, false));
					}
				}
				return settings;
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.AW.Diagnostics.Debug.WriteLine(ex, this, "ReadSettings");
				throw ex;
			}
		}


		/// <summary>
		/// For codes 5 and 7 with no stored entry, creates one with codes "5" and "7" and empty
		/// lists and stores it under "5_7", so a later Save writes it out.
		/// </summary>
		public PowerSourceApplicationSettings GetConfig(int powerSourceCode, int productCode)
		{
			string id = CreateHashKey(powerSourceCode, productCode);

			PowerSourceApplicationSettings config = null;

			try
			{
				if (!_powerSourceAppSettingsFromIdString.TryGetValue(id, out config) || config == null)
				{
					 DRAVEVIO.Robotics.AW.Diagnostics.Debug.WriteLine(null, this, "GetConfig", "Config does not exist. New config entry will be created. psCode=" + powerSourceCode + " prodCode=" + productCode);
					config = new PowerSourceApplicationSettings();
					config.PowerSourceCode = powerSourceCode.ToString();
					config.ProductCode = productCode.ToString();
					_powerSourceAppSettingsFromIdString.Add(id, config);
				}
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.AW.Diagnostics.Debug.WriteLine(ex, this, "GetConfig");
			}

			return config;
		}

		/// <summary>
		/// Returns false on any exception, such as a missing file, malformed XML or a bad code;
		/// because the map was cleared first, it then holds only the entries parsed before the
		/// failure.
		/// </summary>
		public bool Load(string fileName)
		{
			try
			{
				_powerSourceAppSettingsFromIdString.Clear();

				using (XmlReader xmlReader = new XmlTextReader(fileName))
				{
					if (xmlReader != null)
					{
						while (xmlReader.Read())
						{
							// Element
							if (xmlReader.NodeType == XmlNodeType.Element)
							{
								switch (xmlReader.Name)
								{
									case "PowerSource":
										// The subtree reader confines the parse to this
										// PowerSource element and its descendants.
										ParseXmlPowerSourceNode(xmlReader.ReadSubtree());
										break;

									default:
										break;
								}
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.AW.Diagnostics.Debug.WriteLine(ex, this, "Load");
				
				return false;
			}
		}

		/// <summary>
		/// Reads the codes before the children and stores the entry only after all children are
		/// read. View groups are appended in file order, and Tuning keys from several Tuning
		/// elements are merged. A later AdvancedUI replaces the Settings of an earlier one.
		/// </summary>
		private void ParseXmlPowerSourceNode(XmlReader reader)
		{
			try
			{
				if(reader != null)
				{
					reader.MoveToContent();

					// Only the codes come from the PowerSource attributes.
					PowerSourceApplicationSettings powerSourceConfig = ReadPowerSourceConfig(reader);

					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							switch (reader.Name)
							{
								case "ViewGroup":
									ViewGroup viewGroup = ReadViewGroup(reader.ReadSubtree());
									powerSourceConfig.ViewGroups.Add(viewGroup);
									break;

								case "AdvancedUI":
									powerSourceConfig.Settings = ReadSettings(reader.ReadSubtree());
									break;

								case "Tuning":
									// Get all tuning key's into the list
                                    powerSourceConfig.TuningKeys.AddRange(ReadTuning(reader.ReadSubtree()));
									break;
							}
						}
					}

					// The codes are re-parsed as integers, so a missing or non-numeric attribute
					// throws and fails the Load; "007" becomes key "7_…" and still matches
					// GetConfig(7, …), while the entry keeps the text "007". A second PowerSource
					// with the same codes makes Add throw.
					_powerSourceAppSettingsFromIdString.Add(CreateHashKey(Int32.Parse(powerSourceConfig.PowerSourceCode), Int32.Parse(powerSourceConfig.ProductCode)), powerSourceConfig);
				}
			}
			catch(Exception ex)
			{
				Diagnostics.Debug.WriteLine(ex, this, "ParseXmlPowerSourceNode");
				throw ex;
			}
		}

		private PowerSourceApplicationSettings ReadPowerSourceConfig(XmlReader reader)
		{
			try
			{
				PowerSourceApplicationSettings powerSourceConfig = new PowerSourceApplicationSettings();
				
				if(reader != null)
				{
					// An absent attribute leaves the code null.
					powerSourceConfig.PowerSourceCode  = reader.GetAttribute("powerSourceCode");
					powerSourceConfig.ProductCode      = reader.GetAttribute("productCode");
				}
				return powerSourceConfig;
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.AW.Diagnostics.Debug.WriteLine(ex, this, "ReadPowerSourceConfig");
				throw ex;
			}
		}

		/// <summary>
		/// Writes one PowerSource element per stored entry, in dictionary order; Tuning and
		/// AdvancedUI are always written, even when empty.
		/// </summary>
		public bool Save(string fileName)
		{
			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;

				using (XmlWriter xmlWriter = XmlWriter.Create(fileName, settings))
				{
					xmlWriter.WriteStartElement("ArcitecAppConfig");

					foreach (PowerSourceApplicationSettings powerSourceConfig in _powerSourceAppSettingsFromIdString.Values)
					{
						xmlWriter.WriteStartElement("PowerSource");
						xmlWriter.WriteAttributeString("powerSourceCode",powerSourceConfig.PowerSourceCode); 
						xmlWriter.WriteAttributeString("productCode", powerSourceConfig.ProductCode); 
						
						foreach (ViewGroup viewGroup in powerSourceConfig.ViewGroups)
						{
							xmlWriter.WriteStartElement("ViewGroup");
							xmlWriter.WriteAttributeString("name", viewGroup.Name);
							if (viewGroup.ReadOnly)
							{
								xmlWriter.WriteAttributeString("ReadOnly", bool.TrueString);
							}
							foreach (string visibleKey in viewGroup.VisibleKeys)
							{
								xmlWriter.WriteStartElement("Key");
								xmlWriter.WriteString(visibleKey);
								xmlWriter.WriteEndElement();
							}
							xmlWriter.WriteEndElement();
						}

						xmlWriter.WriteStartElement("Tuning");
						foreach (string tuningKey in powerSourceConfig.TuningKeys)
						{
							xmlWriter.WriteElementString("Key", tuningKey);
						}
						xmlWriter.WriteEndElement();

						xmlWriter.WriteStartElement("AdvancedUI");
						foreach (var setting in powerSourceConfig.Settings)
						{
							// Settings become attributes that ReadSettings reads back as strings
							// of kind Unknown.
							xmlWriter.WriteAttributeString(setting.Name, setting.Value.ToString());
						}
						xmlWriter.WriteEndElement();
						xmlWriter.WriteEndElement();
					}
					// Closes the root element that is still open.
					xmlWriter.WriteEndDocument();
				}
				return true;
			}
			catch (Exception ex)
			{
				DRAVEVIO.Robotics.AW.Diagnostics.Debug.WriteLine(ex, this, "Save");
				
				return false;
			}
		}
	}
}
