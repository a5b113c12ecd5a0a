// Stand-in for Firebase Realtime Database (Firebase.Database): one JSON tree kept in a folder under Application.persistentDataPath; writes at a path update that part of the tree.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        private static FirebaseDatabase m_defaultInstance;
        private static readonly object m_lock = new object();

        public static FirebaseDatabase DefaultInstance
        {
            get
            {
                if (m_defaultInstance == null)
                {
                    m_defaultInstance = new FirebaseDatabase();
                }
                return m_defaultInstance;
            }
        }

        public DatabaseReference RootReference
        {
            get { return new DatabaseReference(new string[0]); }
        }

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "firebase-database", "database.json"); }
        }

        internal static JToken Read(string[] path)
        {
            lock (m_lock)
            {
                JToken node = Load();
                foreach (string key in path)
                {
                    JObject obj = node as JObject;
                    node = obj == null ? null : obj[key];
                    if (node == null)
                    {
                        return null;
                    }
                }
                return node.Type == JTokenType.Null ? null : node.DeepClone();
            }
        }

        internal static void Write(string[] path, JToken value)
        {
            lock (m_lock)
            {
                if (value != null && value.Type == JTokenType.Null)
                {
                    value = null;
                }
                JToken root = Load();
                if (path.Length == 0)
                {
                    root = value;
                }
                else
                {
                    JObject rootObj = root as JObject;
                    if (rootObj == null)
                    {
                        rootObj = new JObject();
                        root = rootObj;
                    }
                    JObject parent = rootObj;
                    for (int i = 0; i < path.Length - 1; ++i)
                    {
                        JObject child = parent[path[i]] as JObject;
                        if (child == null)
                        {
                            child = new JObject();
                            parent[path[i]] = child;
                        }
                        parent = child;
                    }
                    string last = path[path.Length - 1];
                    if (value == null)
                    {
                        // Parent objects stay in the file even when this leaves them empty, so a
                        // snapshot of one still exists. In Firebase a node with no children does
                        // not exist.
                        parent.Remove(last);
                    }
                    else
                    {
                        parent[last] = value;
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, root == null ? "null" : root.ToString(Formatting.None));
            }
        }

        private static JToken Load()
        {
            if (!File.Exists(FilePath))
            {
                return null;
            }
            JToken root = JToken.Parse(File.ReadAllText(FilePath));
            return root.Type == JTokenType.Null ? null : root;
        }
    }

    public sealed class DatabaseReference
    {
        private readonly string[] m_path;

        internal DatabaseReference(string[] path)
        {
            m_path = path;
        }

        public string Key
        {
            get { return m_path.Length == 0 ? null : m_path[m_path.Length - 1]; }
        }

        public DatabaseReference Child(string pathString)
        {
            // Path parts are not checked here. Firebase refuses keys that contain '.', '#', '$',
            // '[' or ']'.
            string[] parts = pathString.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string[] path = new string[m_path.Length + parts.Length];
            m_path.CopyTo(path, 0);
            parts.CopyTo(path, m_path.Length);
            return new DatabaseReference(path);
        }

        public Task SetRawJsonValueAsync(string jsonValue)
        {
            try
            {
                FirebaseDatabase.Write(m_path, string.IsNullOrEmpty(jsonValue) ? null : JToken.Parse(jsonValue));
                // The task is already complete once the local file is written. In Firebase it
                // completes when the server has taken the write.
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        public Task SetValueAsync(object value)
        {
            try
            {
                // Any object Json.NET can serialize is stored. Firebase's SetValueAsync takes only
                // primitives, strings, dictionaries and lists.
                FirebaseDatabase.Write(m_path, value == null ? null : JToken.FromObject(value));
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            try
            {
                return Task.FromResult(new DataSnapshot(Key, FirebaseDatabase.Read(m_path)));
            }
            catch (Exception e)
            {
                return Task.FromException<DataSnapshot>(e);
            }
        }

        public override string ToString()
        {
            return "/" + string.Join("/", m_path);
        }
    }

    public sealed class DataSnapshot
    {
        private readonly JToken m_value;

        internal DataSnapshot(string key, JToken value)
        {
            Key = key;
            m_value = value;
        }

        public string Key { get; private set; }

        public bool Exists
        {
            get { return m_value != null; }
        }

        public string GetRawJsonValue()
        {
            return m_value == null ? null : m_value.ToString(Formatting.None);
        }
    }
}
