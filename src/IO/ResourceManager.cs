/*
 * Loads game assets by path from one opened resource file and caches them under a type-and-path
 * key. Cache lifetime is scoped by a stack of ID lists: each new load registers its ID in the top
 * list, PopState drops everything registered since the matching PushState, and FlushCache drops
 * all. OpenResourceFile must come before any load, and LoadTextureManifest before sprite or
 * flipbook loads, because a sprite resolves through the manifest's image table to a texture page.
 * Sounds and animations return clones after their first load, so later callers each get their own
 * instance.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;


using Eldenex.Media;
using Eldenex.IO;


using Eldenex.Drawing;
using Eldenex.Input;
using Eldenex.Input.Speech;
using Eldenex.Drawing.Drawing3D;
using Eldenex.Drawing.Animation;
using Eldenex.Text;

namespace Eldenex.IO
{
    public class ResourceManager
    {
        ResourceFile _resourceFile;

        /// <summary>
        /// Stack of scopes; the constructor pushes a base scope so registration always finds a
        /// list. PushState and PopState must stay paired, since a load after the last list is
        /// popped makes Peek throw InvalidOperationException.
        /// </summary>
        Stack<List<ResourceID>> _resourceBank = new Stack<List<ResourceID>>();

        Dictionary<ResourceID, Object> _resourceCache = new Dictionary<ResourceID, object>();
        Game _game;

        /// <summary>
        /// Page paths indexed by ImageInfo.Page, in the order the manifests list them.
        /// </summary>
        List<String> _texturePagePaths = new List<string>();

        /// <summary>
        /// Keyed by lower-cased image path, so sprite lookups ignore case.
        /// </summary>
        Dictionary<String, ImageInfo> _imageInfoMap = new Dictionary<string, ImageInfo>();

        public ResourceManager(Game game)
        {
            _game = game;
            PushState();
        }

        public void FlushCache()
        {
            _resourceCache.Clear();
        }

        public void PushState()
        {
            _resourceBank.Push( new List<ResourceID>());
        }

        public void PopState()
        {
            // Removes only IDs registered in this scope. Objects already handed out keep working,
            // but the next load of the same path builds a new one.
            List<ResourceID> ids = _resourceBank.Pop();
            foreach(ResourceID id in ids)
            {
                _resourceCache.Remove(id);
            }
        }

        public void OpenResourceFile(string path)
        {
            _resourceFile = ResourceFile.Open( path);
        }

        /// <summary>
        /// Substring match on lower-cased keys: "walk" matches both "sprites/walk01" and
        /// "sprites/sidewalk". Results come back in map order, unsorted.
        /// </summary>
        public string[] GetImageFileList(string strSubName)
        {
            List<string> fileList = new List<string>();

            strSubName = strSubName.ToLower();

            foreach (var kv in _imageInfoMap)
            {
                if (kv.Key.Contains(strSubName))
                {
                    fileList.Add(kv.Key);
                }
            }

            return fileList.ToArray();
        }

        public void LoadTextureManifest(string path)
        {
            using (Stream stream = _resourceFile.GetResource(path))
            {
                LoadTextureManifest(stream);
            }
        }

        /// <summary>
        /// Layout: a page count and that many page paths, then an image count and, for each image,
        /// a path followed by its ImageInfo. A repeated image path overwrites the earlier entry.
        /// </summary>
        public void LoadTextureManifest(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            Int32 numPages = reader.ReadInt32();
            for (Int32 i = 0; i < numPages; i++)
            {
                string path = reader.ReadString();
                _texturePagePaths.Add(path);
            }

            Int32 numImages = reader.ReadInt32();
            for (Int32 i = 0; i < numImages; i++)
            {
                string path = reader.ReadString();
                ImageInfo info = new ImageInfo(reader);
                _imageInfoMap[path.ToLower()] = info;
            }
        }

        private Stream GetResourceStream(string path)
        {
            // Only the file lookup lower-cases the path; ResourceIDs are built from the path as
            // the caller passed it.
            return _resourceFile.GetResource(path.ToLower());
        }

        public WordHelpDB LoadWordHelpDB(string path)
        {
            ResourceID id = new ResourceID(ResourceTypes.WordHelpDB, path);
            Object tempResource;

            // Builds and registers the resource only on a cache miss, then returns the shared
            // instance.
            if (!_resourceCache.TryGetValue(id, out tempResource))
            {
                using (Stream stream = GetResourceStream(path))
                {
                    tempResource = new WordHelpDB(_game, stream, Path.GetDirectoryName(path));
                }
                RegisterResouce(id, tempResource);
            }

            return (WordHelpDB)tempResource;
        }

        public FlipBook LoadFlipBook(string name, TimeSpan tTotal)
        {
            string[] files = GetImageFileList(name);
            List<Sprite> sprites = new List<Sprite>();

            // An empty match throws rather than yielding a flipbook with no frames.
            if (files.Length == 0)
            {
                throw new ApplicationException("Flipbook " + name + " not found");
            }

            // Frames play in sorted name order, so numbered names need equal-width numbers:
            // "walk10" sorts before "walk2".
            Array.Sort(files);

            foreach (string file in files)
            {
                sprites.Add(_game.ResourceManager.LoadSprite(file));
            }

            return new FlipBook(sprites.ToArray(), tTotal);
        }

        public SoundBank LoadSoundBank(string path, Sound defaultSound)
        {
            ResourceID id = new ResourceID(ResourceTypes.SoundBank, path);
            Object tempResource;

            if (!_resourceCache.TryGetValue(id, out tempResource))
            {
                using (Stream stream = GetResourceStream(path))
                {
                    tempResource = new SoundBank(this, stream, defaultSound);
                }
                RegisterResouce(id, tempResource);
            }

            return (SoundBank)tempResource;
        }

        public LocalizedTextBank LoadTextBank(string path)
        {
            ResourceID id = new ResourceID(ResourceTypes.TextBank, path);
            Object tempResource;

            if (!_resourceCache.TryGetValue(id, out tempResource))
            {
                using (Stream stream = GetResourceStream(path))
                {
                    tempResource = new LocalizedTextBank(stream);
                }
                RegisterResouce(id, tempResource);
            }

            return (LocalizedTextBank)tempResource;
        }

        public Sound LoadSound(string path)
        {
            ResourceID id = new ResourceID(ResourceTypes.Sound, path);
            Object tempResource;
            if (!_resourceCache.TryGetValue(id, out tempResource))
            {
                // If the sound system cannot parse the data, the stream is reopened and wrapped in
                // a NullSound, so a bad sound still yields an object and is cached like any other.
                try
                {
                    using (Stream stream = GetResourceStream(path))
                    {
                        tempResource = _game.SoundSystem.LoadSound(stream);
                    }
                }
                catch
                {
                    using (Stream stream = GetResourceStream(path))
                    {
                        tempResource = new NullSound(stream);
                    }
                }
                RegisterResouce(id, tempResource);

                // The first caller gets the cached object itself.
                return (Sound)tempResource;
            }

            // Later callers get a Clone of the cached sound, so several copies can play at once.
            Sound sound = (Sound)tempResource;
            // always return an instance
            return sound.Clone();
        }

        public ScreenFont LoadFont(string path)
        {
            ResourceID id = new ResourceID(ResourceTypes.Font, path);
            Object tempResource;

            if (!_resourceCache.TryGetValue(id, out tempResource))
            {
                // The font's name is the file name without folder or extension: "fonts/Title.fnt"
                // gives "Title".
                string name = Path.GetFileNameWithoutExtension(path);
                using (Stream stream = GetResourceStream(path))
                {
                    tempResource = new ScreenFont(_game, name, stream);
                }
                RegisterResouce(id, tempResource);
            }

            return (ScreenFont)tempResource;
        }

        public TexturePage LoadTexturePage(string path)
        {
            ResourceID id = new ResourceID(ResourceTypes.TexturePage, path);
            Object tempResource;

            if (!_resourceCache.TryGetValue(id, out tempResource))
            {
                using (Stream stream = GetResourceStream(path))
                {
                    tempResource = _game.Renderer.LoadTexturePage(stream);
                }
                RegisterResouce(id, tempResource);
            }
            return (TexturePage)tempResource;
        }

        private Sprite LoadSpriteInternal(string path)
        {
            ImageInfo info;

            try
            {
                // A missing image is reported as a FileNotFoundException carrying the path, not as
                // a dictionary error.
                info = _imageInfoMap[path.ToLower()];
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                throw new FileNotFoundException("Did you build resouces?", path);
            }

            // The page itself goes through the cache, so all sprites on one page share a single
            // TexturePage.
            string pagePath = _texturePagePaths[info.Page];

            TexturePage texturePage = LoadTexturePage(pagePath);
            return new Sprite(texturePage, info, path);
        }

        public Sprite LoadSprite(string path)
        {
            ResourceID id = new ResourceID(ResourceTypes.Sprite, path);
            Object tempResource;

            if (!_resourceCache.TryGetValue(id, out tempResource))
            {
                tempResource = LoadSpriteInternal(path);
                RegisterResouce(id, tempResource);
            }

            return (Sprite)tempResource;

        }

        /// <summary>
        /// Not cached: every call builds a new ModelEntity. The name and mesh count at the head of
        /// the stream are read only to move past them before the reader is handed on.
        /// </summary>
        public ModelEntity LoadModel(string path)
        {
            using (Stream stream = GetResourceStream(path))
            {
                BinaryReader reader = new BinaryReader(stream);
                string name = reader.ReadString();
                Int32 meshcount = reader.ReadInt32();

                return new ModelEntity(_game, reader);
            }
        }

        public FloatChannel LoadAmpChannel(string path)
        {
            ResourceID id = new ResourceID(ResourceTypes.AmpChannel, path);

            Object tempResource;
            if (!_resourceCache.TryGetValue(id, out tempResource))
            {
                using (Stream stream = GetResourceStream(path))
                {
                    BinaryReader reader = new BinaryReader(stream);

                    FloatChannel channel = new FloatChannel();
                    // Amplitudes are keyed at fixed 1/30 second steps: value i gets time i/30, so
                    // 90 values span 0 to about 2.97 seconds.
                    float sampleInterval = 1.0f / 30.0f;
                    float currentTime = 0;

                    int count = reader.ReadInt32();

                    for (int i = 0; i < count; i++)
                    {
                        float amp = reader.ReadSingle();

                        channel.SetKey(currentTime, amp);
                        currentTime += sampleInterval;
                    }

                    tempResource = channel;
                    // Registered only after all values were read, so a truncated file throws
                    // before anything is cached.
                    RegisterResouce(id, tempResource);
                }
            }
            return (FloatChannel) tempResource;
        }

        private void RegisterResouce(ResourceID id, object resource)
        {
            _resourceCache[id] = resource;
            // IDs go to the innermost scope, so popping that scope evicts them.
            _resourceBank.Peek().Add(id);
        }

        public ModelAnimation LoadAnimation(string path)
        {
            ResourceID id = new ResourceID(ResourceTypes.ModelAnimation, path);
            Object tempResource;

            if (!_resourceCache.TryGetValue(id, out tempResource))
            {
                using (Stream stream = GetResourceStream(path))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    string name = reader.ReadString();
                    Int32 meshcount = reader.ReadInt32();

                    tempResource = new ModelAnimation(_game, reader);
                    RegisterResouce(id, tempResource);
                }
            }
            else
            {
                // As with sounds, the first load returns the cached animation itself and later
                // loads return a Clone.
                tempResource = ((ModelAnimation)tempResource).Clone();
            }
            return (ModelAnimation)tempResource;
        }
    }
}
