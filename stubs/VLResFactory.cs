// Stand-in for the resource factory and its server (VLResFactory), replaced by a local folder: a
// resource is the file whose name without extension is its resId. Audio loads from a WAV file,
// Animation from a Unity .anim text file; a resId with no such file loads as null.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace VLResFactory
{
    public enum LoaderResType
    {
        Audio,
        Animation
    }

    public class DownloadData
    {
        /// <summary>The resource's file, or null when there is none.</summary>
        public string path;
    }

    public class BaseData
    {
        private readonly object asset;

        internal BaseData(object asset)
        {
            this.asset = asset;
        }

        public object Get()
        {
            return asset;
        }
    }

    public class ResFactory
    {
        public static readonly ResFactory Instance = new ResFactory();

        private string folder;

        /// <summary>Where the resources are; by default Res under Application.streamingAssetsPath.</summary>
        public string Folder
        {
            get { return folder ?? Path.Combine(Application.streamingAssetsPath, "Res"); }
            set { folder = value; }
        }

        public void GetAssetFile(string resId, Action<DownloadData> finished, Action<float> progress)
        {
            string path = Directory.Exists(Folder)
                ? Directory.EnumerateFiles(Folder).FirstOrDefault(file => Path.GetFileNameWithoutExtension(file) == resId)
                : null;
            progress?.Invoke(1f);
            finished?.Invoke(new DownloadData { path = path });
        }

        public void LoadRes(LoaderResType resType, string resId, Action<BaseData> finished)
        {
            GetAssetFile(resId, file =>
            {
                object asset = null;
                if (file.path != null)
                {
                    asset = resType == LoaderResType.Audio ? LoadWav(resId, file.path) : LoadAnim(file.path);
                }
                finished?.Invoke(new BaseData(asset));
            }, null);
        }

        /// <summary>The clip is named by the resId; its length is the data chunk's size over the byte rate.</summary>
        private static AudioClip LoadWav(string resId, string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                return null;
            }
            int byteRate = 0;
            for (int chunk = 12; chunk + 8 <= bytes.Length; chunk += 8 + BitConverter.ToInt32(bytes, chunk + 4))
            {
                string id = Encoding.ASCII.GetString(bytes, chunk, 4);
                if (id == "fmt ")
                {
                    byteRate = BitConverter.ToInt32(bytes, chunk + 16);
                }
                else if (id == "data" && byteRate > 0)
                {
                    return new AudioClip(resId, (float)BitConverter.ToInt32(bytes, chunk + 4) / byteRate);
                }
            }
            return null;
        }

        /// <summary>The clip takes m_Name, and its length from m_StopTime.</summary>
        private static AnimationClip LoadAnim(string path)
        {
            string text = File.ReadAllText(path);
            Match name = Regex.Match(text, @"^\s*m_Name:\s*(.*?)\s*$", RegexOptions.Multiline);
            Match stopTime = Regex.Match(text, @"^\s*m_StopTime:\s*(\S+)", RegexOptions.Multiline);
            if (!name.Success || !stopTime.Success)
            {
                return null;
            }
            return new AnimationClip(name.Groups[1].Value, float.Parse(stopTime.Groups[1].Value, CultureInfo.InvariantCulture));
        }
    }
}
