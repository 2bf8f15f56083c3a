/*
 * Stores and restores the sync settings as an XML file: write turns the dialog options and the
 * TypeRecord dictionary into a desiteCfg document, and checkAndRead parses such a document back
 * into the dialog controls and the synchronizer. Reading merges the file's records into
 * Synchronizer.TypeRecordDict by key, then aligns TypeRecordList with that dictionary. A foreign
 * config is imported without its database path or its sync dates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.IO;

namespace RevitSyncProp
{
	public class Config
	{	

		/// <summary>
		/// Derives the config path by replacing everything from the last dot on, e.g. model.rvt
		/// becomes model.desiteCfg.xml; an empty name or one without a dot gives "", meaning no
		/// config.
		/// </summary>
		public static string fnFromRevitFn(string revitFn)
		{
			if (revitFn.Length == 0) { return ""; }

			if (revitFn.LastIndexOf('.') < 0) { return ""; }

			String settingsFn = revitFn.Remove(revitFn.LastIndexOf('.')) + ".desiteCfg.xml";
			return settingsFn;
		}

        public static void write(string configFn, string desiteDB, Dictionary<string, TypeRecord> typeRecDict, bool syncOnlyNewer, bool createParameters)
        {

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("  ");
            XmlWriter writer = XmlWriter.Create(configFn, settings);
            writer.WriteStartDocument();
            writer.WriteComment("This file was created by valnevo SyncProp plugin for Revit, " + DateTime.Now.ToString());
            writer.WriteStartElement("desiteCfg");
            writer.WriteElementString("desiteDB", desiteDB);
            writer.WriteElementString("syncOnlyNewer", (syncOnlyNewer ? "1" : "0"));
            writer.WriteElementString("createParameters", (createParameters ? "1" : "0"));

            writer.WriteStartElement("Parameters");
            foreach (TypeRecord rec in typeRecDict.Values)
            {
                writer.WriteStartElement("Parameter");
                writer.WriteAttributeString("datatype", rec.typeDesite);
                writer.WriteAttributeString("asRevitParam", rec.nameRevit);
                writer.WriteAttributeString("asRevitParamType", rec.typeRevit.ToString());
                // Convert.ToInt32 writes the flag as 1 or 0, which XmlConvert.ToBoolean in
                // checkAndRead accepts.
                writer.WriteAttributeString("synchronize", System.Convert.ToInt32(rec.synchronize).ToString());
                // Written in the invariant culture, so a config can be read on a machine with
                // another culture.
                writer.WriteAttributeString("lastSynchronized", rec.lastSyncDate.ToString(CultureInfo.InvariantCulture));
                // The nameDesite value is the element's text, not an attribute; checkAndRead reads
                // it from the text node after the attributes.
                writer.WriteValue(rec.nameDesite);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();


            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();

        }

		public static bool checkAndRead(string configFn, SyncDialog dl, Synchronizer synchronizer, bool foreignConfig = false)
		{

			if (!File.Exists(configFn)) { return false; }

			// Read whole, so that no exception below leaves the config file open.
			XmlReader reader = XmlReader.Create(new MemoryStream(File.ReadAllBytes(configFn)));
			int inConfig = 0;
			int matching = 0;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "desiteDB")
					{
						// Read moves from the start tag onto its text node, whose Value is the
						// element's content; the two flags below are read the same way.
						reader.Read();
						if (!foreignConfig)
						{
							dl.loadFile(reader.Value); 
							dl.openFileDialogDb.FileName = reader.Value;
						}
					}

					if (reader.Name == "syncOnlyNewer")
					{
						reader.Read();
						dl.checkBoxUpdateOnlyNewer.Checked = (reader.Value == "1");
					}

					if (reader.Name == "createParameters")
					{
						reader.Read();
						dl.checkBoxCreateParameters.Checked = (reader.Value == "1");
					}


					if (reader.Name == "Parameter")
					{
						TypeRecord rec = new TypeRecord();
						// inConfig counts every Parameter in the file and matching counts those
						// whose key also appears in TypeRecordList; both are only reported for a
						// foreign config.
						inConfig++;
						rec.typeDesite = reader.GetAttribute("datatype");
						
						//legacy check if the xs:? bit is given, then all ss is okay, if it is just coded as a type, add the xs: on...
						if (!rec.typeDesite.StartsWith("xs:"))
						{
							rec.typeDesite = RevitValnevoPlugin.Utility.textToXs(rec.typeDesite);
						}

						rec.nameRevit = reader.GetAttribute("asRevitParam");
                        
						String attributeValue = reader.GetAttribute("asRevitParamType");
						if (attributeValue != null)
						{
							rec.typeRevit = RevitTypes.getTypeByName(attributeValue);
						}
						else
						{
							rec.typeRevit = RevitValnevoPlugin.Utility.xsToRevitType(rec.typeDesite); //legacy
						}

						attributeValue = reader.GetAttribute("synchronize"); 
						if (attributeValue != null)
						{
							rec.synchronize = System.Xml.XmlConvert.ToBoolean(attributeValue);
						}
						else
						{
							// A missing synchronize attribute means the parameter is synced.
							rec.synchronize = true;

						}

						attributeValue = reader.GetAttribute("lastSynchronized"); 
						if ((attributeValue != null)&&(!foreignConfig))
						{
							// For a foreign config the date is dropped so that every parameter
							// counts as never synced.
							// Configs written before in the current culture are still read in it.
							if (!DateTime.TryParseExact(attributeValue, "G", CultureInfo.InvariantCulture, DateTimeStyles.None, out rec.lastSyncDate))
								rec.lastSyncDate = Convert.ToDateTime(attributeValue);
						}
						else
						{
							rec.lastSyncDate = DateTime.MinValue;
						
						}

						reader.Read();
						rec.nameDesite = reader.Value;

						// Indexing instead of Add lets a later Parameter with the same key replace
						// an earlier one.
						synchronizer.TypeRecordDict[rec.getKey()] = rec;
						foreach(TypeRecord recRec in synchronizer.TypeRecordList)
						{
							if (rec.getKey() == recRec.getKey())
							{
								matching++;
							}
						}
					}
				}
			}
			reader.Close();

			//update typeRecordList to reflect the configs 
			for (int i = 0; i < synchronizer.TypeRecordList.Count; i++)
			{
				// Config records replace list entries with the same key but keep the list entry's
				// typeId; list entries the config lacks are added to the dictionary, so afterwards
				// both collections hold the same keys.
				if (synchronizer.TypeRecordDict.ContainsKey(synchronizer.TypeRecordList[i].getKey()))
				{
					int tempId = synchronizer.TypeRecordList[i].typeId;
					synchronizer.TypeRecordList[i] = synchronizer.TypeRecordDict[synchronizer.TypeRecordList[i].getKey()];
					synchronizer.TypeRecordList[i].typeId = tempId;
				}
				else
				{
					synchronizer.TypeRecordDict.Add(synchronizer.TypeRecordList[i].getKey(), synchronizer.TypeRecordList[i]);
				}
			}

			if (foreignConfig)
			{
				RevitValnevoPlugin.Output.box(inConfig + " Parameter config sets imported, " + matching + " matching the current DB.", "Config Import");
			}

			// Refreshes the grid only after the controls and records have all been updated.
			dl.updateDataGridView();
			return true;
		}
	}

}
