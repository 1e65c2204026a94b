/*
 * Describes components, each with a type, a name and a list of typed, named properties, in a shape
 * XmlSerializer can write to a file and read back. Save and Load log any failure and rethrow it.
 * FilterUnused prunes properties in place, and the two Find methods return list indices by linear
 * search, or -1 when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace Jalvador.HMI.Support
{
   public class TGT
   {
      /// <summary>
      /// Extra types list handed to every XmlSerializer built here.
      /// </summary>
      static Type[] m_serializerList = new Type[] { typeof(TGT) };

      public List<component> components;

      public class property
      {
         /// <summary>
         /// Empty-string defaults mean an element absent from the XML leaves "" rather than null.
         /// </summary>
         private string m_type = string.Empty;

         public string type
         {
            get { return m_type; }
            set { m_type = value; }
         }

         private string m_name = string.Empty;

         public string name
         {
            get { return m_name; }
            set { m_name = value; }
         }
      }


      public class component
      {
         private string m_type = string.Empty;

         public string type
         {
            get { return m_type; }
            set { m_type = value; }
         }

         private string m_name = string.Empty;

         public string name
         {
            get { return m_name; }
            set { m_name = value; }
         }

         public List<property> properties;
      }

      public void Save(string fileName)
      {
         try
         {
            // FileMode.Create replaces any existing file with the serialized content.
            Stream s = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);

            XmlSerializer xs = new XmlSerializer(typeof(TGT), m_serializerList);
            xs.Serialize(s, this);
            s.Close();
         }
         catch (Exception e)
         {
            JalvadorLogger.WriteLine(e);
            throw e;
         }
      }

      /// <summary>
      /// Returns a newly deserialized object and leaves this instance unchanged. FileShare.None
      /// makes the open fail while another handle has the file open.
      /// </summary>
      public TGT Load(string fileName)
      {
         TGT ret = null;
         try
         {
            using (Stream filestr = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
            {
            XmlSerializer serializer = new XmlSerializer(typeof(TGT), m_serializerList);
            ret = (TGT)serializer.Deserialize(filestr);

            filestr.Close();
            }
         }
         catch (Exception e)
         {
            JalvadorLogger.WriteLine(e);
            throw e;
         }
         return ret;
      }


      public void FilterUnused()
      {
         int i;
         property prop;
         bool important;

         foreach (component comp in components)
         {
            // Runs backwards, so RemoveAt only shifts entries already visited. Needs components
            // and every properties list to be non-null.
            for (i = comp.properties.Count - 1; i >= 0; i--)
            {
               prop = comp.properties[i];

               switch (prop.type)
               {
                  case "System.Int32":
                  case "System.Boolean":
                  case "System.String":
                  case "System.Drawing.Color":
                  case "System.Drawing.Font":
                     {
                        important = true;
                        break;
                     }
                  default:
                     {
                        important = false;
                        break;
                     }
               }

               // This switch assigns important in every case, so whether a property stays depends
               // on its name. A property named Font stays, while one named Tag is removed whatever
               // its type.
               switch (prop.name)
               {
                  case "Name":
                  case "BackColor":
                  case "ForeColor":
                  case "LineColor":
                  case "Text":
                  case "Value":
                  case "Checked":
                  case "Font":
                  case "Top":
                  case "Left":
                  case "Right":
                  case "Bottom":
                  case "Width":
                  case "Height":
                  case "ImageName":
                  case "GotoPage":
                     {
                        important = true;
                        break;
                     }
                  default:
                     {
                        important = false;
                        break;
                     }
               }

               if (!important)
               {
                  comp.properties.RemoveAt(i);
               }
            }
         }
      }

      public int FindComponentIndex(string z_ComponentType) {
          int ci = -1;
          for(int i=0; i<components.Count; ++i) {
              // Exact, case-sensitive match on type; the first match wins.
              if( components[i].type.Equals(z_ComponentType) ) {
                  ci = i;
                  break;
              }
          }

          return ci;
      }

      /// <summary>
      /// z_ci must be a valid component index, so a -1 from FindComponentIndex has to be checked
      /// first. Returns the first property whose name matches exactly, or -1.
      /// </summary>
      public int FindPropertyIndex(int z_ci, string z_PropertyName) {
          int pi = -1;

          for(int p=0; p< components[z_ci].properties.Count; ++p ) {
              if( components[z_ci].properties[p].name.Equals(z_PropertyName) ) {
                  pi = p;
                  break;
              }
          }

          return pi;
      }
   }
}
