// Stand-in for the product's 3D content library (Autodesk.ZenlaTro.PnP3dContentMgd): content domains and their
// adapters. Parametric ("P3D") geometry parameters are kept on the part, in its ContentGeometryParamDefinition
// property as "name=value,..." under the script named by ContentGeometryTemplate; block-based ("BLK") families
// are drawings in the content folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public class PnP3dACPParam
    {
        public string ParamName { get; set; }
        public string ParamType { get; set; }
        public string LongTip { get; set; }
        public string DefaultValue { get; set; }
    }

    public class PnP3dACPScript
    {
        private readonly List<PnP3dACPParam> m_params = new List<PnP3dACPParam>();

        public string ScriptName { get; set; }

        /// <summary>The number of connection ports the script draws.</summary>
        public int ConnPortNum { get; set; }

        public List<PnP3dACPParam> Params
        {
            get { return m_params; }
        }
    }

    /// <summary>Reads and writes the geometry of the parts of one content domain.</summary>
    public partial class PnP3dContentAdapter
    {
        internal const string TemplateProperty = "ContentGeometryTemplate";
        internal const string ParamProperty = "ContentGeometryParamDefinition";

        public PnP3dContentAdapter(string domain)
        {
            ContentDomain = domain;
        }

        public string ContentDomain { get; private set; }

        private static string Read(Part part, string name)
        {
            if (part == null || !part.PropertyNames.Contains(name))
                return string.Empty;
            object value = part[name];
            return value == null || value is DBNull ? string.Empty : value.ToString();
        }

        /// <summary>The script of the part and its parameters (length parameters); null when the part names no script.</summary>
        public virtual PnP3dACPScript getMetaData(Part part)
        {
            string script = Read(part, TemplateProperty);
            if (string.IsNullOrEmpty(script))
                return null;
            PnP3dACPScript meta = new PnP3dACPScript { ScriptName = script };
            foreach (KeyValuePair<string, string> pair in getPartGeometryData(part))
                meta.Params.Add(new PnP3dACPParam { ParamName = pair.Key, ParamType = "LENGTH", LongTip = pair.Key, DefaultValue = string.Empty });
            return meta;
        }

        /// <summary>The part's geometry parameters by name, in stored order.</summary>
        public virtual Dictionary<string, string> getPartGeometryData(Part part)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string item in Read(part, ParamProperty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = item.IndexOf('=');
                string name = (eq < 0 ? item : item.Substring(0, eq)).Trim();
                if (name.Length > 0)
                    values[name] = eq < 0 ? string.Empty : item.Substring(eq + 1).Trim();
            }
            return values;
        }

        /// <summary>Writes the given parameters onto the part, keeping the others; false when there is no part.</summary>
        public virtual bool setPartGeometryData(Part part, Dictionary<string, string> values)
        {
            if (part == null || values == null)
                return false;
            Dictionary<string, string> merged = getPartGeometryData(part);
            foreach (KeyValuePair<string, string> pair in values)
                merged[pair.Key] = pair.Value;
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in merged)
            {
                if (text.Length > 0)
                    text.Append(',');
                text.Append(pair.Key).Append('=').Append(pair.Value);
            }
            part[ParamProperty] = text.ToString();
            return true;
        }
    }

    /// <summary>The adapter of block-based families: one drawing per family in the content folder, with a preview image.</summary>
    public partial class PnP3dGenericAdapter : PnP3dContentAdapter
    {
        public PnP3dGenericAdapter(string domain)
            : base(domain)
        {
        }

        public string getContentDWGPath(Part part)
        {
            string family = part.PropertyNames.Contains("PartFamilyId") ? Convert.ToString(part["PartFamilyId"]) : string.Empty;
            if (string.IsNullOrEmpty(family))
                return null;
            return PnP3dContentConfig.GetInstance().getBlkContentDWGPath(family.ToUpper(), part.Repository.Name, part.Repository.Version, false);
        }

        public string getPreviewImagePath(Part part)
        {
            string dwg = getContentDWGPath(part);
            return dwg == null ? null : Path.ChangeExtension(dwg, ".png");
        }
    }

    /// <summary>The content domains known here ("P3D" parametric, "BLK" block-based) and their adapters.</summary>
    public class PnP3dContentManager
    {
        private static PnP3dContentManager s_instance;
        private readonly Dictionary<string, PnP3dContentAdapter> m_adapters = new Dictionary<string, PnP3dContentAdapter>(StringComparer.OrdinalIgnoreCase);

        private PnP3dContentManager()
        {
            m_adapters["P3D"] = new PnP3dContentAdapter("P3D");
            m_adapters["BLK"] = new PnP3dGenericAdapter("BLK");
        }

        public static PnP3dContentManager getContentManager()
        {
            return s_instance ?? (s_instance = new PnP3dContentManager());
        }

        /// <summary>The adapter of the domain; null for an unknown domain.</summary>
        public PnP3dContentAdapter findAdapterByContentDomain(string domain)
        {
            PnP3dContentAdapter adapter;
            return domain != null && m_adapters.TryGetValue(domain, out adapter) ? adapter : null;
        }
    }

    /// <summary>
    /// Where content lives: the folder named by PNP3D_CONTENT, else a folder under the common application data, else
    /// (when there is none) the plain content folder that ships beside the program.
    /// </summary>
    public class PnP3dContentConfig
    {
        private static PnP3dContentConfig s_instance;

        public static PnP3dContentConfig GetInstance()
        {
            return s_instance ?? (s_instance = new PnP3dContentConfig());
        }

        public string ContentRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PNP3D_CONTENT");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PnP3dContent");
                    if (!Directory.Exists(root))
                        root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content");
                }
                return root;
            }
        }

        public static string getContentRootPath()
        {
            return GetInstance().ContentRoot;
        }

        /// <summary>
        /// Whether the setting of the content folder can be changed: here the setting is the environment, and the
        /// folder it names must be one the user can write in (made when missing).
        /// </summary>
        public static bool isLocalPlantContentFolderKeyRW()
        {
            try
            {
                string root = GetInstance().ContentRoot;
                Directory.CreateDirectory(root);
                string probe = Path.Combine(root, Guid.NewGuid().ToString() + ".tmp");
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>The common content pack, whose specs and catalogs sit in a folder of that name.</summary>
        public PnP3dContentPack CPackCommon
        {
            get { return new PnP3dContentPack("Common"); }
        }

        /// <summary>The drawing of a block-based family: CONTENT/BLK/catalog/version/FAMILY.dwg; with create the folder is made.</summary>
        public string getBlkContentDWGPath(string familyGuid, string catalogName, string catalogVersion, bool create)
        {
            if (string.IsNullOrEmpty(familyGuid))
                return null;
            string dir = Path.Combine(Path.Combine(Path.Combine(ContentRoot, "BLK"), string.IsNullOrEmpty(catalogName) ? "default" : catalogName), catalogVersion ?? string.Empty);
            if (create && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return Path.Combine(dir, familyGuid + ".dwg");
        }
    }

    /// <summary>A content pack: Path is the name of its folder within a spec or catalog folder.</summary>
    public class PnP3dContentPack
    {
        public PnP3dContentPack(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
