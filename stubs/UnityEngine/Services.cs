// Stands in for the Unity engine: its console, layers and resource loading.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        // There is no scene view: the segment is printed.
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
            Console.WriteLine("DrawLine " + start + " -> " + end + " " + color);
        }
    }

    public struct LayerMask
    {
        // The built-in layers, then the user layers in the order they are first asked for.
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName)
        {
            if (!layers.TryGetValue(layerName, out int layer))
            {
                // The first user layer is 8
                layer = layers.Count + 3;
                layers[layerName] = layer;
            }
            return layer;
        }
    }

    // Loads blank GameObjects named after the placeholder files under Resources/ beside the program.
    public static class Resources
    {
        private static string Folder(string path) => Path.Combine(AppContext.BaseDirectory, "Resources", path);

        public static Object Load(string path, Type systemTypeInstance)
        {
            string folder = Path.GetDirectoryName(Folder(path));
            if (!Directory.Exists(folder))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(path))
                {
                    return new GameObject(Path.GetFileNameWithoutExtension(file));
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> found = new List<Object>();
            if (Directory.Exists(Folder(path)))
            {
                foreach (string file in Directory.GetFiles(Folder(path)))
                {
                    found.Add(new GameObject(Path.GetFileNameWithoutExtension(file)));
                }
            }
            return found.ToArray();
        }
    }
}
