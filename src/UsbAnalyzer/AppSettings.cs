/*
 * User preferences stored as XML in AppSettings.xml, which is resolved against the current working
 * directory. XmlSerializer reads and writes the public read/write properties, so each property
 * name is an element name in the file; renaming a property makes older files lose that value on
 * Load. The public parameterless constructor is what lets XmlSerializer create the instance. Load
 * fills this object from the file and Save writes it back.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace BRIVIREN.UsbAnalyzer {
    public class AppSettings {
        private uint    m_ui32ActiveFilters;
        private string  m_strDeviceIdFilters  = "";
        private string  m_strEndpointFilters = "";
        private bool    m_bRelativeTimestamps;
        /// <summary>
        /// When the file has no element for this value, the deserialized instance keeps this
        /// initializer's 10, so Load copies 10.
        /// </summary>
        private uint    m_ui32NumAsyncIos = 10;
        private bool    m_bDisableMessageView;
        private string  m_strOpenSaveDirectory = "";
        private bool    m_bDisablePulldownsBeforeChirp;

        public uint ActiveFilters {
            get { return m_ui32ActiveFilters; }
            set { m_ui32ActiveFilters = value; }
        }

        public string DeviceIdFilters {
            get { return m_strDeviceIdFilters; }
            set { m_strDeviceIdFilters = value; }
        }

        public string EndpointFilters {
            get { return m_strEndpointFilters; }
            set { m_strEndpointFilters = value; }
        }

        public bool RelativeTimestamps {
            get { return m_bRelativeTimestamps; }
            set { m_bRelativeTimestamps = value; }
        }

        public uint NumAsyncIos {
            get { return m_ui32NumAsyncIos; }
            set { m_ui32NumAsyncIos = value; }
        }

        public bool DisableMessageView {
            get { return m_bDisableMessageView; }
            set { m_bDisableMessageView = value; }
        }

        public string OpenSaveDirectory {
            get { return m_strOpenSaveDirectory; }
            set { m_strOpenSaveDirectory = value; }
        }

        public bool DisablePulldownsBeforeChirp {
            get { return m_bDisablePulldownsBeforeChirp; }
            set { m_bDisablePulldownsBeforeChirp = value; }
        }

        public AppSettings() {
        }
        
        /// <summary>
        /// XmlSerializer always builds its own object, so this deserializes into a temporary
        /// instance and copies its fields across. Any exception, such as a missing file or
        /// malformed XML, is swallowed before any field is assigned, so the current values stay as
        /// they were.
        /// </summary>
        public void Load() {
            StreamReader sr = null;
            try {
                sr = new StreamReader("AppSettings.xml");
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AppSettings));
                AppSettings appSettings = xmlSerializer.Deserialize(sr) as AppSettings;
                sr.Close();
                m_ui32ActiveFilters         = appSettings.m_ui32ActiveFilters;
                m_strDeviceIdFilters        = appSettings.m_strDeviceIdFilters;
                m_strEndpointFilters        = appSettings.m_strEndpointFilters;
                m_bRelativeTimestamps       = appSettings.m_bRelativeTimestamps;
                m_ui32NumAsyncIos           = appSettings.m_ui32NumAsyncIos;
                m_bDisableMessageView       = appSettings.m_bDisableMessageView;
                m_strOpenSaveDirectory      = appSettings.m_strOpenSaveDirectory;
                m_bDisablePulldownsBeforeChirp = appSettings.m_bDisablePulldownsBeforeChirp;
            } catch (Exception ) {
                // A file that cannot be read is closed all the same, so that Save can replace it.
                if (sr != null) {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Overwrites AppSettings.xml in the working directory; exceptions reach the caller.
        /// </summary>
        public void Save() {
            StreamWriter sw = new StreamWriter("AppSettings.xml");
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AppSettings));
            xmlSerializer.Serialize(sw, this);
            sw.Close();
        }
    }
}
