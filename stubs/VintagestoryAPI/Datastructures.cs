/*
 * Part of the stand-in for the game: the attribute tree that block entities save into.
 */
using System.Collections.Generic;

namespace Vintagestory.API.Datastructures
{
    /// <summary>
    /// Holds only ints and bools; the game's tree attribute also stores strings, floats, nested
    /// trees and more.
    /// </summary>
    public interface ITreeAttribute
    {
        void SetInt(string key, int value);
        int GetInt(string key, int defaultValue = 0);
        void SetBool(string key, bool value);
        bool GetBool(string key, bool defaultValue = false);
        bool HasAttribute(string key);
    }

    public class TreeAttribute : ITreeAttribute
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetInt(string key, int value) => values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) ? (int)v : defaultValue;
        public void SetBool(string key, bool value) => values[key] = value;
        public bool GetBool(string key, bool defaultValue = false) => values.TryGetValue(key, out object v) ? (bool)v : defaultValue;
        public bool HasAttribute(string key) => values.ContainsKey(key);
    }
}
