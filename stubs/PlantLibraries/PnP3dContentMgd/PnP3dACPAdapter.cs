// Stand-in for the product's 3D content library (Autodesk.ZenlaTro.PnP3dContentMgd): the parametric ("P3D") adapter and
// the images of content. A script's parameters are listed in CONTENT/P3D/<script>.params (one name per line), its
// sizing image is CONTENT/P3D/<script>.png; a part's preview image is the png next to its content drawing.
// A script may have CONTENT/P3D/<script>.shape beside it (Group, ConnPortNum, FirstPortEndtypes as name=value lines).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dContentMgd
{
    public partial class PnP3dContentAdapter
    {
        public enum imageType
        {
            SQUARED,
            WIDE
        }

        /// <summary>The preview image of the part; null when it has none.</summary>
        public Image getImage(Part part, imageType type)
        {
            return LoadImage(PreviewImagePath(part));
        }

        internal virtual string PreviewImagePath(Part part)
        {
            return null;
        }

        internal virtual string SizingImagePath(Part part)
        {
            return null;
        }

        /// <summary>The preview image of the part's content; null when it has none.</summary>
        public Bitmap getPreviewImage(Part part)
        {
            return LoadImage(PreviewImagePath(part)) as Bitmap;
        }

        /// <summary>The sizing image of the part's geometry; null when it has none.</summary>
        public Bitmap getSizingImage(Part part)
        {
            return LoadImage(SizingImagePath(part)) as Bitmap;
        }

        internal static Image LoadImage(string path)
        {
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : Image.FromFile(path);
        }
    }

    public partial class PnP3dGenericAdapter
    {
        public PnP3dGenericAdapter()
            : this("BLK")
        {
        }

        internal override string PreviewImagePath(Part part)
        {
            return getPreviewImagePath(part);
        }
    }

    /// <summary>The adapter of parametric families, whose geometry is a script with length parameters.</summary>
    public class PnP3dACPAdapter : PnP3dContentAdapter
    {
        public PnP3dACPAdapter()
            : base("P3D")
        {
        }

        private static string ScriptFile(string scriptName, string extension)
        {
            return Path.Combine(Path.Combine(PnP3dContentConfig.GetInstance().ContentRoot, "P3D"), scriptName + extension);
        }

        /// <summary>The script and its parameters; null when the script is not in the content folder.</summary>
        public PnP3dACPScript getMetaData(string scriptName)
        {
            if (string.IsNullOrEmpty(scriptName) || !File.Exists(ScriptFile(scriptName, ".params")))
                return null;
            PnP3dACPScript script = new PnP3dACPScript { ScriptName = scriptName };
            script.ConnPortNum = ReadShapeInfo(scriptName).TryGetValue("ConnPortNum", out string ports) && int.TryParse(ports, out int count) ? count : 0;
            foreach (string line in File.ReadAllLines(ScriptFile(scriptName, ".params")))
            {
                if (line.Trim().Length > 0)
                    script.Params.Add(new PnP3dACPParam { ParamName = line.Trim(), ParamType = "LENGTH", LongTip = line.Trim(), DefaultValue = string.Empty });
            }
            return script;
        }

        /// <summary>The scripts in the content folder (those with a .params file).</summary>
        public static List<string> getScriptNames()
        {
            List<string> names = new List<string>();
            string folder = Path.Combine(PnP3dContentConfig.GetInstance().ContentRoot, "P3D");
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.params"))
                    names.Add(Path.GetFileNameWithoutExtension(file));
            }
            names.Sort(StringComparer.OrdinalIgnoreCase);
            return names;
        }

        /// <summary>The scripts whose group holds the part type and whose first port takes the end type (all for an empty one).</summary>
        public List<string> getScripts(string partType, string endType)
        {
            List<string> names = new List<string>();
            foreach (string name in getScriptNames())
            {
                Dictionary<string, string> info = ReadShapeInfo(name);
                info.TryGetValue("Group", out string group);
                info.TryGetValue("FirstPortEndtypes", out string endTypes);
                if (!string.IsNullOrEmpty(partType) && (group ?? string.Empty).IndexOf(partType, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                if (!string.IsNullOrEmpty(endType) && Array.FindIndex((endTypes ?? string.Empty).Split(','), t => string.Equals(t.Trim(), endType, StringComparison.OrdinalIgnoreCase)) < 0)
                    continue;
                names.Add(name);
            }
            return names;
        }

        /// <summary>What the shape browser shows of a script: the lines "name=value" of CONTENT/P3D/&lt;script&gt;.shape
        /// (Group, ConnPortNum, FirstPortEndtypes); empty when there is no such file.</summary>
        public static Dictionary<string, string> ReadShapeInfo(string scriptName)
        {
            Dictionary<string, string> info = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string file = ScriptFile(scriptName, ".shape");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        info[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return info;
        }

        /// <summary>The parameter definition of a family made on the script: "name=default,..." in the order given.</summary>
        public string getCompoundMetaData(List<PnP3dACPParam> parameters)
        {
            List<string> pairs = new List<string>();
            foreach (PnP3dACPParam param in parameters)
                pairs.Add(param.ParamName + "=" + (param.DefaultValue ?? string.Empty));
            return string.Join(",", pairs);
        }

        internal override string SizingImagePath(Part part)
        {
            return part == null || string.IsNullOrEmpty(part.Geometry.Name) ? null : ScriptFile(part.Geometry.Name, ".png");
        }

        /// <summary>The sizing image of the script; null when it has none.</summary>
        public Image getSizingImage(string scriptName)
        {
            return string.IsNullOrEmpty(scriptName) ? null : LoadImage(ScriptFile(scriptName, ".png"));
        }

        /// <summary>The image file of a valve body with its actuator (BODY_ACTUATOR.png), else that of the body; null when neither is there.</summary>
        public static string getValveImage(string bodyScript, string actuatorScript)
        {
            if (string.IsNullOrEmpty(bodyScript))
                return null;
            foreach (string file in new[] { ScriptFile(bodyScript + "_" + actuatorScript, ".png"), ScriptFile(bodyScript, ".png") })
            {
                if (File.Exists(file))
                    return file;
            }
            return null;
        }
    }
}
