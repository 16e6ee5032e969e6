/*
 * Maps spoken words to recording file names and, on first request, loads a word's sound or
 * amplitude channel through the game's ResourceManager, caching the result per lower-cased word.
 * The stream holds a count followed by that many word and file-name string pairs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Eldenex;
using Eldenex.Media;
using Eldenex.Drawing.Animation;

namespace Eldenex.Input.Speech
{
    public class WordHelpDB
    {
        Dictionary<string, string> _wordFileLookup = new Dictionary<string, string>();
        Dictionary<string, Sound> _wordLookup = new Dictionary<string, Sound>();
        Dictionary<string, FloatChannel> _channelLookup = new Dictionary<string, FloatChannel>();
        Game _game;

        public WordHelpDB(Game game, Stream stream, string soundLocation)
        {
            _game = game;
            BinaryReader reader = new BinaryReader(stream);

            Int32 count = reader.ReadInt32();
            for (Int32 i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                string value = reader.ReadString();
                _wordFileLookup[key] = value;
            }
        }

        public Sound GetWord(string word)
        {
            // Lookups lower-case the word, but stored keys are kept as read, so only lower-case
            // keys in the data can match.
            string key = word.ToLower();

            if (_wordLookup.ContainsKey(key))
            {
                return _wordLookup[key];
            }

            if (_wordFileLookup.ContainsKey(key))
            {
                string fileName = _wordFileLookup[key];
                Sound sound = _game.ResourceManager.LoadSound(fileName);

                _wordLookup[key] = sound;
                return sound;
            }

            // Words with no recording return null.
            return null;
        }

        public FloatChannel GetFloatChannel(string word)
        {
            string key = word.ToLower();

            if (_channelLookup.ContainsKey(key))
            {
                return _channelLookup[key];
            }

            if (_wordFileLookup.ContainsKey(key))
            {
                string fileName = _wordFileLookup[key];
                // The channel file shares the sound's path with its extension changed:
                // "words/hello.wav" becomes "words/hello.amp".
                FloatChannel channel = _game.ResourceManager.LoadAmpChannel(Path.ChangeExtension(fileName, "amp"));

                _channelLookup[key] = channel;
                return channel;
            }

            return null;
        }
    }
}
