/*
 * Translates between local file paths and portable cloud paths that begin with a bracketed tag
 * such as "[ONEDRIVE]" or "[WebServer]". One shared instance keeps a list of mappings from tag to
 * local root. For the "fvc" and "fvc_ws" configurations, the constructor seeds this list with
 * Dropbox roots read from Dropbox's info.json and the OneDrive folder read from the registry.
 * Callers later add catalog, special-folder and web-server mappings. ConvertToCloudPath swaps a
 * matching local prefix for its tag, and ConvertFromCloudPath does the reverse; it can also turn
 * "[WebServer]" paths into web addresses that carry a session token.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ZalnoNia
{
    public class CloudStorage
    {
        /// <summary>
        /// Pairs a bracketed tag with the local root it stands for. AddMapping stores the root
        /// lowercased and replaces whole entries instead of editing them.
        /// </summary>
        public class CloudMapping
        {
            public String m_CloudRoot;
            public String m_LocalRoot;

            public CloudMapping(String cloud_root, String local_root)
            {
                m_CloudRoot = cloud_root;
                m_LocalRoot = local_root;
            }

            public String CloudRoot { get { return m_CloudRoot; } }
            public String LocalRoot { get { return m_LocalRoot; } }
        }

        /// <summary>
        /// Private constructor: the only instance is m_GlobalCloudStorage, built by the static
        /// initializer. ProgramConfiguration.m_Config must therefore already be set when this class
        /// is first used.
        /// </summary>
        private CloudStorage()
        {
            m_ActiveCloudMappings = new List<CloudMapping>();
            m_SpecialFoldersMappings = new List<CloudMapping>();

            if(ProgramConfiguration.m_Config.Configname == "fvc" || ProgramConfiguration.m_Config.Configname == "fvc_ws")
            {
                AddDropBox();
                AddOneDrive();
            }
        }

        public void AddCatalogFolder(string catalog_path)
        {
            // All catalog folders share the "[LOCAL]" tag, so a second call replaces the first
            // folder.
            AddCloudMapping("[LOCAL]", catalog_path);
        }

        private void AddDropBox()
        {
            try
            {
                // info.json is tried under local app data first, then under roaming app data. If
                // neither file can be read, dataBytes stays null and no Dropbox mapping is added.
                byte[] dataBytes = null;
                string dropbox_info_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                dropbox_info_path += @"\Dropbox\info.json";
                try
                {
                    dataBytes = System.IO.File.ReadAllBytes(dropbox_info_path);
                }
                catch(Exception)
                {
                }

                if (dataBytes == null)
                {
                    dropbox_info_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                    dropbox_info_path += @"\Dropbox\info.json";
                    try
                    {
                        dataBytes = System.IO.File.ReadAllBytes(dropbox_info_path);
                    }
                    catch (Exception)
                    {
                    }
                }     

                if (dataBytes != null)
                {
                    // The JSON reader exposes the JSON as XML elements, so nested values such as
                    // business.path can be selected with the XPath "business/path".
                    var jsonReader = System.Runtime.Serialization.Json.JsonReaderWriterFactory.CreateJsonReader(dataBytes, new XmlDictionaryReaderQuotas());

                    var dropbox_info = XElement.Load(jsonReader);
                    if (dropbox_info != null)
                    {
                        try
                        {
                            // Each account type has its own try block, so a malformed business
                            // entry does not prevent the personal one from being added.
                            var business_root = dropbox_info.XPathSelectElement("business/path");
                            if (business_root != null)
                            {
                                string root = business_root.Value;
                                AddCloudMapping("[DROPBOX_BUSINESS]", root);
                            }
                        }
                        catch (Exception)
                        {

                        }

                        try
                        {
                            var personal_root = dropbox_info.XPathSelectElement("personal/path");
                            if (personal_root != null)
                            {
                                string root = personal_root.Value;
                                AddCloudMapping("[DROPBOX_PERSONAL]", root);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            catch (Exception e1)
            {
                System.Console.WriteLine(e1.Message);
            }
        }
        private void AddOneDrive()
        {
            try
            {
                // Three registry locations are tried in order, and the first value found wins.
                // Passing null as the default gives null both when the key is absent and when the
                // value is absent.
                Object root_value = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\OneDrive", "UserFolder", null);
                if(root_value == null)
                {
                    root_value = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\SkyDrive", "UserFolder", null);
                }
                if (root_value == null)
                {
                    root_value = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\SkyDrive", "UserFolder", null);
                }

                if (root_value != null)
                {
                    String teams_root = root_value.ToString();
                    AddCloudMapping("[ONEDRIVE]", teams_root);
                }
            }
            catch(Exception e1)
            {
                System.Console.WriteLine(e1.Message);
            }
        }

        /// <summary>
        /// A special-folder mapping is also an active mapping. It is kept in a second list as well,
        /// so ClearSpecialFolderMapping knows which entries to drop.
        /// </summary>
        public void AddSpecialFolderMapping(String cloud_id, String local_root)
        {
            CloudMapping cloud = AddMapping(cloud_id, local_root);
            m_SpecialFoldersMappings.Add(cloud);
        }
        public void ClearSpecialFolderMapping()
        {
            foreach(CloudMapping special_folder_map in m_SpecialFoldersMappings)
            {
                m_ActiveCloudMappings.Remove(special_folder_map);
            }
            m_SpecialFoldersMappings.Clear();
        }

        public void AddWebsiteMapping(String active_mapping, String local_hosting_folder)
        {
            // Both arguments must be non-blank for anything to change, and a null argument throws
            // at Trim.
            if (active_mapping.Trim() != String.Empty && local_hosting_folder.Trim() != String.Empty)
            {
                // The base address is used only when converting back with include_hosted. The
                // hosting folder becomes an ordinary "[WebServer]" mapping.
                m_ActiveWebServer = active_mapping;
                AddCloudMapping("[WebServer]", local_hosting_folder);
            }
        }
        public void AddCloudMapping(String cloud_id, String local_root)
        {
            AddMapping(cloud_id, local_root);
        }
        private CloudMapping AddMapping(String cloud_id, String local_root)
        {
            local_root = local_root.ToLower();

            for (int i = 0; i < m_ActiveCloudMappings.Count; i++)
            {
                if (m_ActiveCloudMappings[i].m_CloudRoot == cloud_id)
                {
                    m_ActiveCloudMappings[i] = new CloudMapping(cloud_id, local_root);
                    return m_ActiveCloudMappings[i];
                }
            }
            CloudMapping cloud = new CloudMapping(cloud_id, local_root);
            m_ActiveCloudMappings.Add(cloud);
            return cloud;
        }
        public void RemoveCloudMapping(String cloud_id, String local_root)
        {
            // Only the tag is matched. If no entry has the tag, nothing happens.
            int rem_idx = -1;
            for (int i = 0; i < m_ActiveCloudMappings.Count; i++)
            {
                if (m_ActiveCloudMappings[i].m_CloudRoot == cloud_id)
                {
                    rem_idx = i;
                    break;
                }
            }
            if(rem_idx >= 0)
            {
                m_ActiveCloudMappings.RemoveAt(rem_idx);
            }
        }

        /// <summary>
        /// Example: the mapping "[ONEDRIVE]" to "c:\od" and the path "C:\OD\img\a.jpg". The prefix
        /// "C:\OD" lowercases to "c:\od" and matches, giving "[ONEDRIVE]\img\a.jpg". The first
        /// match in list order wins, and a path with no match is returned unchanged.
        /// </summary>
        public String ConvertToCloudPath(String local_path)
        {
            // Check for zip-embedded file path
            if (ZipImageHelper.IsZipEntryPath(local_path))
            {
                var (cloudPart, internalPath) = ZipImageHelper.ParseZipEntryPath(local_path);
                var cloudPath = ConvertToCloudPath(cloudPart);
                return ZipImageHelper.CreateZipEntryPath(cloudPath, internalPath);
            }

            foreach (CloudMapping mapping in m_ActiveCloudMappings)
            {
                Int32 root_len = mapping.m_LocalRoot.Length;

                if(root_len <= local_path.Length)
                {
                    if (local_path.Substring(0, root_len).ToLower() == mapping.m_LocalRoot)
                    {
                        return mapping.m_CloudRoot + local_path.Substring(root_len);
                    }
                }
            }
            return local_path;
        }

        public String ConvertFromCloudPathIncludeWebHosted(String cloud_path)
        {
            return ConvertFromCloudPath(cloud_path, true);
        }
        /// <summary>
        /// Adds the token as a query parameter, escaped, using "&amp;" when the address already has
        /// a query and "?" otherwise. An empty address or empty token leaves the address unchanged.
        /// </summary>
        private String AppendSessionToken(String url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            var token = MainWindow.m_MainWindow?.GetSessionToken();
            if (string.IsNullOrEmpty(token)) return url;

            if (url.Contains("?"))
                return url + "&token=" + Uri.EscapeDataString(token);
            else
                return url + "?token=" + Uri.EscapeDataString(token);
        }
        public String ConvertFromCloudPath(String cloud_path, Boolean include_hosted = false)
        {
            if (cloud_path == null)
            {
                return cloud_path;
            }

            // Check for zip-embedded file path
            if (ZipImageHelper.IsZipEntryPath(cloud_path))
            {
                var (cloudPart, internalPath) = ZipImageHelper.ParseZipEntryPath(cloud_path);
                var localPath = ConvertFromCloudPath(cloudPart, include_hosted);
                return ZipImageHelper.CreateZipEntryPath(localPath, internalPath);
            }

            // Only a path whose first character is '[' is treated as tagged. If there is no ']',
            // IndexOf gives -1 and sub_mapping becomes empty, so the path comes back unchanged
            // unless some mapping has an empty tag.
            if (cloud_path.Length > 0 && cloud_path[0] == '[')
            {
                int end_idx = cloud_path.IndexOf(']');

                string sub_mapping = cloud_path.Substring(0, end_idx + 1);
                if(include_hosted && sub_mapping == "[WebServer]")
                {
                    try
                    {
                        if (m_ActiveWebServer != null && m_ActiveWebServer != "")
                        {
                            int idx = m_ActiveWebServer.IndexOf(@"//");

                            String prefix_http = m_ActiveWebServer.Substring(0, idx);
                            String sub_suffix = cloud_path.Substring(end_idx+1);

                            String full_path = "";
                            if (prefix_http == "http:" || prefix_http == "https:")
                            {
                                full_path = new System.Uri(m_ActiveWebServer + sub_suffix).AbsoluteUri;
                                full_path = AppendSessionToken(full_path);
                            }
                            else
                            {
                                // A base that is not http or https is joined directly, with no URI
                                // normalization and no token.
                                full_path = m_ActiveWebServer + sub_suffix;
                            }

                            return full_path;
                        }
                    }
                    catch (Exception e1)
                    {
                        System.Console.WriteLine("Failed to setup server root:" + e1.Message);
                    }
                }

                // Otherwise the tag is swapped for its local root. An unknown tag leaves the path
                // unchanged.
                foreach (CloudMapping mapping in m_ActiveCloudMappings)
                {
                    if (mapping.m_CloudRoot == sub_mapping)
                    {
                        return mapping.m_LocalRoot + cloud_path.Substring(end_idx + 1);
                    }
                }
            }

            return cloud_path;
        }

        public static CloudStorage m_GlobalCloudStorage = new CloudStorage();
        /// <summary>
        /// Returns a new list, with the web-server base appended as an extra "[WebServer]" entry.
        /// That tag can therefore appear twice: once for the hosting folder and once for the base
        /// address.
        /// </summary>
        public List<CloudMapping> GetActiveCloudMappings()
        {
            List<CloudMapping> active_folders = new List<CloudMapping>();
            active_folders.AddRange(m_ActiveCloudMappings);

            if(m_ActiveWebServer != null)
            {
                active_folders.Add(new CloudMapping("[WebServer]", m_ActiveWebServer));
            }
            return active_folders;
        }
        public List<CloudMapping> GetSpecialFolderMappings()
        {
            // Returns the live list, so changes the caller makes to it affect
            // ClearSpecialFolderMapping.
            return m_SpecialFoldersMappings;
        }

        String m_ActiveWebServer;
        List<CloudMapping> m_ActiveCloudMappings;
        List<CloudMapping> m_SpecialFoldersMappings;
    }
}
