/*
 * Saves and loads an object of type T as XML at a path taken from the object passed in. Failures
 * are reported through UiMessage.Display rather than thrown. When the file is missing, Deserialize
 * writes a default instance to that path and returns it, so the next load finds a file; other load
 * failures return a fresh T without writing anything.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace BigDataClientLib
{
	public static class ObjectSerializer<T> where T : ISerializableObject, new()
	{
		/// <summary>
		/// Uses InstancePath when it is not null, else the type name plus ".xml" relative to the
		/// current directory; a T named Config gives Config.xml.
		/// </summary>
		private static string getFilename(ISerializableObject so)
		{
			string filename = "";
			Type myType = typeof (T);
			if (myType != null)
			{
				if (so.InstancePath!=null)
				{
					filename = so.InstancePath;
				}
				else
				{
					filename = myType.Name + ".xml";
				}
			}

			return filename;
		}
		public static void Serialize(ISerializableObject so)
		{
			string filename = getFilename(so);
			try
			{
				// FileMode.Create replaces the contents of any existing file.
				using (FileStream writer = new FileStream(filename, FileMode.Create))
				{
					try
					{
						System.Xml.Serialization.XmlSerializer xmlSzr = new XmlSerializer(typeof (T));
						xmlSzr.Serialize(writer, so);
					}
					catch (Exception ex)
					{
						UiMessage.Display(@"TCPServer: Serialize ",
							filename + @": " + ex.Message, UiMessage.eType.Error, false);
					}
				}
			}
			catch (Exception ex)
			{
				UiMessage.Display(@"TCPServer: Serialize ",
					filename + @": " + ex.Message, UiMessage.eType.Error, false);
			}
		}

		public static T Deserialize(ISerializableObject so)
		{
			string filename = getFilename(so);

			try
			{
				using (FileStream reader = new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
					try
					{
						System.Xml.Serialization.XmlSerializer xmlSzr = new XmlSerializer(typeof (T));
						return (T) xmlSzr.Deserialize(reader);
					}
					catch (Exception ex)
					{
						UiMessage.Display(@"TCPServer: Deserialize ",
							filename + @": " + ex.Message, UiMessage.eType.Error, false);
						return DefaultInstance();
					}
				}
			}
			catch (FileNotFoundException)
			{
				UiMessage.Display(@"TCPServer: Deserialize ",
					filename + @" was not found. Please see the log file for details.", UiMessage.eType.Error, false);
				return CreateNewFile(filename);
			}
			catch (Exception ex)
			{
				string message = filename + " could not be deserialized. Please see the log file for details.";
				UiMessage.Display(@"TCPServer: Deserialize ", message + ":" + ex.Message,
					UiMessage.eType.Error, false);
				return DefaultInstance();
			}
		}

		/// <summary>
		/// Setting InstancePath before Serialize makes the new file land at the same path that
		/// Deserialize looked for.
		/// </summary>
		private static T CreateNewFile(string path)
		{
			T t = new T();
			t.InstancePath = path;

			Serialize(t);
			return t;
		}

		private static T DefaultInstance()
		{
			return new T();
		}
	}
}
