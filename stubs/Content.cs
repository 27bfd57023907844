// Stand-in for the XNA Game Studio 3.1 framework: the content manager. It finds the file of an
// asset under its root directory (`\` and `/` alike, any case, any extension) and reads the
// placeholder formats of src/Content: PNG textures (size from the header), WAV sounds (length
// from the header) and songs, a plain font description, .fx files (the parameters and techniques
// they declare) and plain text models (bones, meshes, skinning clips).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using SkinnedModel;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
        public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ContentManager : IDisposable
    {
        /// <summary>
        /// Stored but never queried here; XNA's manager asks it for the graphics device service
        /// when it builds graphics assets.
        /// </summary>
        private readonly IServiceProvider serviceProvider;
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            this.serviceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public string RootDirectory { get; set; }

        /// <summary>
        /// A null asset name fails with NullReferenceException at the Replace call, where XNA's
        /// Load throws ArgumentNullException.
        /// </summary>
        public T Load<T>(string assetName)
        {
            string key = assetName.Replace('\\', '/').ToLowerInvariant();
            lock (loaded)
            {
                object asset;
                if (loaded.TryGetValue(key, out asset))
                {
                    return (T)asset;
                }
                string path = find(assetName);
                try
                {
                    asset = read(typeof(T), path, assetName);
                }
                catch (Exception e) when (!(e is ContentLoadException))
                {
                    throw new ContentLoadException("Error loading \"" + assetName + "\": " + e.Message, e);
                }
                loaded[key] = asset;
                return (T)asset;
            }
        }

        /// <summary>
        /// Only forgets the cached assets; XNA's Unload also disposes each loaded asset that is
        /// IDisposable.
        /// </summary>
        public void Unload()
        {
            lock (loaded)
            {
                loaded.Clear();
            }
        }

        /// <summary>
        /// Load still works after this call here, while XNA's disposed manager throws
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            Unload();
        }

        private string find(string assetName)
        {
            string directory = Path.Combine(AppContext.BaseDirectory, RootDirectory);
            string[] parts = assetName.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length && directory != null; i++)
            {
                string part = parts[i];
                if (i < parts.Length - 1)
                {
                    directory = Directory.Exists(directory) ? Directory.GetDirectories(directory)
                        .FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase)) : null;
                }
                else if (Directory.Exists(directory))
                {
                    string file = Directory.GetFiles(directory)
                        .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), part, StringComparison.OrdinalIgnoreCase));
                    if (file != null)
                    {
                        return file;
                    }
                }
            }
            throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
        }

        private static object read(Type type, string path, string assetName)
        {
            if (type == typeof(Texture2D))
            {
                byte[] png = File.ReadAllBytes(path);
                if (png.Length < 24 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G')
                {
                    throw new InvalidDataException("not a PNG file");
                }
                Texture2D texture = new Texture2D(null, bigEndian(png, 16), bigEndian(png, 20));
                texture.Name = assetName;
                return texture;
            }
            if (type == typeof(SoundEffect))
            {
                return new SoundEffect(wavDuration(path));
            }
            if (type == typeof(Song))
            {
                return new Song(Path.GetFileNameWithoutExtension(path));
            }
            if (type == typeof(SpriteFont))
            {
                return readFont(path);
            }
            if (type == typeof(Effect))
            {
                Effect effect = readEffect(path);
                effect.Name = assetName;
                return effect;
            }
            if (type == typeof(Model))
            {
                return readModel(path);
            }
            throw new ContentLoadException("Error loading \"" + assetName + "\": no reader for " + type.Name + ".");
        }

        private static int bigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        /// <summary>The length of a PCM WAV file: its data chunk's size over its byte rate.</summary>
        private static TimeSpan wavDuration(string path)
        {
            byte[] wav = File.ReadAllBytes(path);
            if (wav.Length < 12 || System.Text.Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
            {
                throw new InvalidDataException("not a WAV file");
            }
            int byteRate = 0;
            for (int offset = 12; offset + 8 <= wav.Length; )
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, offset, 4);
                int size = BitConverter.ToInt32(wav, offset + 4);
                if (id == "fmt ")
                {
                    byteRate = BitConverter.ToInt32(wav, offset + 16);
                }
                else if (id == "data" && byteRate > 0)
                {
                    return TimeSpan.FromSeconds((double)size / byteRate);
                }
                offset += 8 + size + (size & 1);
            }
            throw new InvalidDataException("WAV file without format or data");
        }

        private static Dictionary<string, string> readSettings(string path)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith("#") || line.Trim().Length == 0)
                {
                    continue;
                }
                int space = line.IndexOf(' ');
                settings[space < 0 ? line : line.Substring(0, space)] = space < 0 ? "" : line.Substring(space + 1);
            }
            return settings;
        }

        private static SpriteFont readFont(string path)
        {
            Dictionary<string, string> settings = readSettings(path);
            return new SpriteFont(float.Parse(settings["advance"], CultureInfo.InvariantCulture),
                                  int.Parse(settings["lineSpacing"], CultureInfo.InvariantCulture), settings["characters"]);
        }

        /// <summary>Top-level declarations become parameters; each technique keeps its passes.</summary>
        private static Effect readEffect(string path)
        {
            string source = Regex.Replace(File.ReadAllText(path), @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);
            Effect effect = new Effect();
            Regex declaration = new Regex(@"^\s*(?:(?:shared|uniform|extern|static|const)\s+)*\w+\s+(\w+)\s*(?:\[[^\]]*\])?\s*(?::[^;=]*)?(?:=[^;]*)?$");
            Regex technique = new Regex(@"technique\s+(\w+)\s*\{((?:[^{}]|\{[^{}]*\})*)\}");
            foreach (Match match in technique.Matches(source))
            {
                int passes = Regex.Matches(match.Groups[2].Value, @"\bpass\b").Count;
                effect.Techniques.add(new EffectTechnique(match.Groups[1].Value, passes));
            }
            int depth = 0;
            string statement = "";
            foreach (char c in technique.Replace(source, ";"))
            {
                if (c == '{') depth++;
                else if (c == '}') { depth--; statement = ""; }
                else if (depth == 0 && c == ';')
                {
                    Match match = declaration.Match(statement);
                    if (match.Success)
                    {
                        effect.Parameters.add(match.Groups[1].Value);
                    }
                    statement = "";
                }
                else if (depth == 0)
                {
                    statement += c;
                }
            }
            if (effect.Techniques.Count > 0)
            {
                effect.CurrentTechnique = effect.Techniques[0];
            }
            return effect;
        }

        private static float[] numbers(string[] words, int first)
        {
            return words.Skip(first).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>No numbers: identity; three: a translation; sixteen: the matrix, row by row.</summary>
        private static Matrix matrix(float[] m)
        {
            if (m.Length == 0)
            {
                return Matrix.Identity;
            }
            if (m.Length == 3)
            {
                return Matrix.CreateTranslation(m[0], m[1], m[2]);
            }
            if (m.Length != 16)
            {
                throw new InvalidDataException("a transform takes 0, 3 or 16 numbers");
            }
            return new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
        }

        private static Model readModel(string path)
        {
            Model model = new Model();
            ModelBone meshBone = null;
            List<float> vertices = new List<float>();
            List<short> indices = new List<short>();
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            string clipName = null;
            TimeSpan clipDuration = TimeSpan.Zero;
            List<Keyframe> keyframes = null;
            Action endMesh = () =>
            {
                if (meshBone != null)
                {
                    model.Meshes.Add(new ModelMesh(meshBone, vertices.ToArray(), indices.ToArray()));
                }
                meshBone = null;
                vertices.Clear();
                indices.Clear();
            };
            Action endClip = () =>
            {
                if (clipName != null)
                {
                    clips[clipName] = new AnimationClip(clipDuration, keyframes.OrderBy(k => k.Time).ToList());
                }
                clipName = null;
            };
            int lineNumber = 0;
            foreach (string line in File.ReadAllLines(path))
            {
                lineNumber++;
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    switch (words[0])
                    {
                        case "bone":
                            int parent = int.Parse(words[2], CultureInfo.InvariantCulture);
                            model.Bones.Add(new ModelBone(words[1], model.Bones.Count, parent < 0 ? null : model.Bones[parent], matrix(numbers(words, 3))));
                            break;
                        case "mesh":
                            endMesh();
                            meshBone = model.Bones[int.Parse(words[1], CultureInfo.InvariantCulture)];
                            break;
                        case "v":
                            vertices.AddRange(numbers(words, 1));
                            break;
                        case "i":
                            indices.AddRange(words.Skip(1).Select(w => short.Parse(w, CultureInfo.InvariantCulture)));
                            break;
                        case "clip":
                            endMesh();
                            endClip();
                            clipName = words[1];
                            clipDuration = TimeSpan.FromSeconds(double.Parse(words[2], CultureInfo.InvariantCulture));
                            keyframes = new List<Keyframe>();
                            break;
                        case "key":
                            keyframes.Add(new Keyframe(int.Parse(words[2], CultureInfo.InvariantCulture),
                                TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)), matrix(numbers(words, 3))));
                            break;
                        default:
                            throw new InvalidDataException("unknown line");
                    }
                }
                catch (Exception e)
                {
                    throw new ContentLoadException(path + ":" + lineNumber + ": " + e.Message, e);
                }
            }
            endMesh();
            endClip();
            if (clips.Count > 0)
            {
                model.Tag = new SkinningData(clips, model.Bones.Select(b => b.Transform).ToList(),
                                             model.Bones.Select(b => b.Parent == null ? -1 : b.Parent.Index).ToList());
            }
            return model;
        }
    }
}
