/*
 * Posts MagicKey to the "magic_key" endpoint through Http and, when the reply is successful, reads
 * the site and licence keys from its XML into the two private properties.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using DalbeRio.Repositories;

namespace DalbeRio.Entities
{
    public class SchoolInstall
    {
        private string SiteLicence { get; set; }
        private string SchoolLicence { get; set; }
        public string MagicKey { get; set; }


        //This ``construct`` method Retrieves school licencing, site licencing keys
        public bool ParseMagicKey()
        {
            NameValueCollection postCollection = new NameValueCollection { { "key", MagicKey } };
            Http.Response returned = Http.Post("magic_key", postCollection);
        
  
            // A missing node makes SelectSingleNode return null, so InnerText throws and the catch
            // turns that into false; a failed post skips parsing and also ends with false from the
            // final line.
            if (returned.successful())
            {
                try
                {
                    
                    //Parse the xml document
                    XmlDocument responseDoc = returned.getAsXmlDocument();
                    SiteLicence = responseDoc.SelectSingleNode("/xml/keys/site").InnerText;
                    SchoolLicence = responseDoc.SelectSingleNode("/xml/keys/licence").InnerText;
                }
                catch (Exception)
                {
                    return false;
                }
            }
         
            return returned.successful();
        }
    }
}
