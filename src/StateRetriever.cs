using System;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Windows.Forms; // for the MessageBox

namespace DmsDiagnostic
{
	/// <summary>
	/// This class allows me to store various settings and things in an XML file
	/// so my programs will open up with all of their settings the way I left them
	/// </summary>
	public class StateRetriever
	{
        public static string SettingsPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\Settings.xml";
        public static string DryTestLog = @"C:\Belbevio\DMS Diagnostic Logs";

        public static object GetState(string xml_filename, Type object_type)
        {
            object obj = null;

            try
            {
                if (File.Exists(xml_filename) == true)
                {
                    // DESERIALIZATION is the word for pulling an object back out of an XML file

                    using (FileStream stream = new FileStream(xml_filename, FileMode.Open))		// open the XML file
                    {
                        // Deserialize the settings...
                        XmlSerializer serializer = new XmlSerializer(object_type);
                        object dobj = serializer.Deserialize(stream);

                        obj = Convert.ChangeType(dobj, object_type);
                    }
                }
                else
                {
                    obj = CreateObject(object_type.FullName);
                    SaveState(xml_filename, obj, false, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("File: " + xml_filename + "\n" + ex.Message, "XML Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return obj;
        }

        private static object CreateObject(string type_name)
        {
            // get the assemblies loaded my this program
            Assembly asm = Assembly.GetExecutingAssembly();
            Type t = asm.GetType(type_name, true, false);
            object obj = Activator.CreateInstance(t);

            return obj;
        }

        public static void SaveState(string filename, object state)
        {
            FileStream stream = null;
            try
            {
                // Serialize the settings, in memory first so a failure leaves the old file as it was
                XmlSerializer serializer = new XmlSerializer(state.GetType());
                MemoryStream memory = new MemoryStream();
                serializer.Serialize(memory, state);
                stream = new FileStream(filename, FileMode.Create);
                memory.WriteTo(stream);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("SaveState: " + ex.Message);
            }
            finally
            {
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
		/// SaveState
		/// Serializes any object to an XML file.
		/// </summary>
		/// <param name="state"> The object to save (make a copy) </param>		
        public static void SaveState(string xml_filename, object state, bool saveasreadonly, bool overwrite)
		{
			FileStream stream = null;

			// Can't save a file that doesn't exist
			if (xml_filename == null)
				return;

			// Assume we'll do nothing if there's nothing to do
			if (state == null)
				return;

            if(overwrite == false)
            {
                if(File.Exists(xml_filename) == true)
                {
                    return;
                }
            }

			try
			{
				// Get the state type
				Type state_type = state.GetType();
								
				XmlSerializer serializer = new XmlSerializer(state_type); //  format to this type of xml
				MemoryStream memory = new MemoryStream();
				serializer.Serialize(memory, state); // the object as xml information, in memory first so a failure leaves the old file as it was
				stream = new FileStream(xml_filename, FileMode.Create); // open the file to be written
				memory.WriteTo(stream); // write the xml out to the file
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "StateRetriever.SaveState error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				if (stream != null)
                {
					stream.Close();

                    if(saveasreadonly)
                        File.SetAttributes(xml_filename, File.GetAttributes(xml_filename) | FileAttributes.ReadOnly); 
                    // make it Read only so nobody can edit the settings for us by accident!!
                }
			}
		}	
	}
}
