using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace StaticFunctions
{	
	public class Functions
	{
	    //readXml
		public static String[][] readXml(String fileName, String keyElementName)
		{
			//Function that reads xml files. It returns a n x m matrix where each n record consists
			//of m element values, in the order they appear in the file.
			//The end of each keyElement delineates which elements represent a full record.
			XmlTextReader reader = null;
			ArrayList records = new ArrayList();
			ArrayList attributes = new ArrayList();
			   
			try
			{
				reader = new XmlTextReader(fileName);			//create the reader
				while (reader.Read())			//start reading the xml file
				{
					// A record ends at each closing key element, so text read before the first
					// closing one joins the first record and text after the last one is dropped.
					if (reader.NodeType==XmlNodeType.EndElement && reader.Name.Equals(keyElementName))
					{
						//Add the whole attributes record, then begin a new attributes record
			 			records.Add(attributes.ToArray(typeof(string)));
						attributes = new ArrayList();
					}
					// Only text nodes are kept, so an empty element adds no value and the later
					// values of that record shift down one place.
					if (reader.NodeType==XmlNodeType.Text)
					{
						attributes.Add(reader.Value);
					}
				}
			}
			catch(Exception e)			//error
			{
				// Null means the read failed. An empty catalogue gives an empty array instead, and
				// appendXml relies on that difference.
				logError(e);
				return null;
			}
			finally			//close the reader
			{
				if (reader != null) reader.Close();
			}
			return (String[][])records.ToArray(typeof(string[]));
		}
		
		//createXml
		public static bool createXml(String fileName)
		{
			//creates a new xml file with the special XmlElement set as the header of the file
			XmlTextWriter writer = null;
			try
			{
				writer = new XmlTextWriter(fileName, null);
				writer.WriteStartDocument();

				writer.WriteStartElement("MapDownloaderXml");
				writer.WriteEndElement();
				writer.WriteEndDocument();
				
			}
			catch (Exception e)
			{
				logError(e);
				return false;
			}
			finally
			{
				if (writer != null) writer.Close();
			}
			return true;
		}
		
		//appendXml
		public static bool appendXml(String fileName, String mainElementName, String[] attributeKeys, String[][] newValues)
		{
			//Function that appends to the end of the specified XmlElement also specified in the other
			//parameters. mainElement is the XmlElement to append to, such as "Map" since it withholds
			//all the attributes we're going to add. attributeKeys being all the attributes we want
			//to add, such as "Name" or "Description". values contains all the data we want to store.
			//Results[x][0] should be the name of the map, Results[x][1] should be the file it is to
			//be located.
			String[][] oldValues = readXml(fileName, mainElementName);

			// The old records are read first, because all the records are written to a temporary
			// file that then replaces this one: a failure on the way leaves the file as it is. If
			// they can't be read, the file is left as it is too.
			if (oldValues==null) return false;

			XmlTextWriter writer = null;
			try
			{
                writer = new XmlTextWriter(fileName + ".tmp", null);
                writer.WriteStartDocument();

                writer.WriteStartElement("MapDownloaderXml");

				// Old records are written before new ones, so the appended records always come
				// last inside the root element.
				writeValues(writer, mainElementName, oldValues, attributeKeys);
				writeValues(writer, mainElementName, newValues, attributeKeys);
				
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Close();
				File.Replace(Path.GetFullPath(fileName + ".tmp"), Path.GetFullPath(fileName), null);
			}
			catch (Exception e)
			{
				logError(e);
				return false;
			}
			finally
			//close file
			{
				if (writer != null) writer.Close();
			}
			return true;
		}
		
		/// <summary>
		/// Each record may hold no more values than attributeKeys has names. A shorter record just
		/// writes fewer child elements.
		/// </summary>
		private static void writeValues(XmlTextWriter writer, string mainElementName, 
									String[][] values, String[] attributeKeys)
		{
			for(int maps=0; maps<values.Length; maps++)
			{
				writer.WriteStartElement(mainElementName);
				for(int attr=0; attr<values[maps].Length; attr++)
				{
					writer.WriteStartElement(attributeKeys[attr]);
					writer.WriteString(values[maps][attr]);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}
		
		//logError
		private static String logFile = "Error log.txt";
		
		/// <summary>
		/// Every failure here is swallowed, because this is called from other catch blocks and must
		/// not throw from them.
		/// </summary>
		public static void logError(Exception e)
		{
			//handle case when there is already a file.
			StreamWriter writer=null;
			// The log file name is relative, so it is resolved against the current working
			// directory.
			if(System.IO.File.Exists(logFile))
			{
				try
				{
					writer=System.IO.File.AppendText(logFile);
					writer.WriteLine("!ERROR ENTRY");
					writer.WriteLine("Error in "+e.Source+" : "+e.TargetSite);
					writer.WriteLine("Stack trace :"+ e.StackTrace);
					writer.WriteLine("Exception message : "+ e.Message);
					writer.WriteLine("Occured at "+ DateTime.Now);
					writer.WriteLine();
				}
				catch(Exception){}
				finally
				{
					if (writer!=null) writer.Close();	//if we managed to open it, close it
				}
			}
			else	//handle cases when no previous file exists
			{
				try
				{
					writer = System.IO.File.CreateText(logFile);
					writer.WriteLine("!ERROR ENTRY");
					writer.WriteLine("Error in "+e.Source+" : "+e.TargetSite);
					writer.WriteLine("Stack trace :"+ e.StackTrace);
					writer.WriteLine("Exception message : "+ e.Message);
					writer.WriteLine("Occured at "+ DateTime.Now);
					writer.WriteLine();
				}
				catch(Exception){}
				finally
				{
					if (writer!=null) writer.Close();
				}
			}
		}
		
		public static String readFileContents(String filename)
		{
			// Null is returned only on failure. An empty file gives an empty string.
			String contents = null;
			StreamReader reader = null;

			try
			{
				reader = new StreamReader(filename);
				contents = reader.ReadToEnd();
			}
			catch (Exception e)
			{
				logError(e);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
			return contents;
		}
		
		public static bool writeFileContents(String filename, String fileContents)
		{
			StreamWriter writer = null;
			try
			{
				// False overwrites the file instead of appending to it.
				writer = new StreamWriter(filename, false);
				writer.Write(fileContents);
				return true;
			}
			catch (Exception e)
			{
				logError(e);
				return false;
			}
			finally
			{
				// Closing flushes the buffered text, so the data reaches the file only here, after
				// true has already been chosen as the result.
				if (writer != null) writer.Close();
			}
		}
		
		public static String readRegKey(String keyName, String keyPath, String rootName)
		{
			//Function that reads a Microsoft Registry's values based on specific keys. Reference on how to
			//use Microsoft's Registry API is at
			//http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfMicrosoftWin32RegistryClassTopic.asp
			//keyName should be the specific key within a certain branch of the registry tree, such as
			//Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders => AppData.
			//This string's value is then returned.
			String value = null;
			RegistryKey key = null;
			try
			{
				// Any rootName other than "local" or "user" leaves key null. The call below then
				// throws, the error is logged and null is returned.
				switch(rootName)			//which branch should we search?
				{
					case "local":
						key = Registry.LocalMachine;
						break;
					case "user":
						key = Registry.CurrentUser;
						break;
					default:
						break;
				}
				key = key.OpenSubKey(keyPath);
				if(key != null) //if we have not failed somewhere
				{
					// A missing value gives null. A value that is not a string makes the cast
					// throw, which is logged and gives null.
					value = (String)key.GetValue(keyName);
				}
			}
			catch(Exception e)
			{
				logError(e);
			}
			finally
			{
				if (key!=null) key.Close();
			}
			return value;
		}
		
		/// <summary>
		/// Each record is expected as name then filename, matching the keys used by
		/// appendMapRecords.
		/// </summary>
		public static String[][] readMapRecords(String fileName)
		{
			return readXml(fileName, "map");
		}

		public static bool appendMapRecords(String fileName, String[][] newValues)
		{
			return appendXml(fileName, "map", new String[]{"name", "filename"}, newValues);
		}
	}
}
