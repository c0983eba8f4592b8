/*
 * Builds name-keyed lookups for pictures, icons and sounds from inspector lists in Start. The
 * getters index the dictionaries directly, so an unknown name throws KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;

public class OS_ResourceManager : MonoBehaviour
{
    public List<Sprite> pictures;
    public Dictionary<string, Sprite> pictureFiles;

    public List<Sprite> icons;
    public Dictionary<string, Sprite> iconFiles;

    public List<AudioClip> sounds;
    public Dictionary<string, AudioClip> soundFiles;

    // Start is called before the first frame update
    void Start()
    {
        pictureFiles = new Dictionary<string, Sprite>();

        // A null pictures list and null sprites are skipped here, but not for icons or sounds. Any
        // duplicate name makes Add throw.
        if (pictures != null)
        {
            foreach (Sprite s in pictures)
            {
                if (s == null)
                    continue;

                pictureFiles.Add(s.name, s);
            }
        }

        iconFiles = new Dictionary<string, Sprite>();

        foreach(Sprite s in icons)
            iconFiles.Add(s.name, s);

        soundFiles = new Dictionary<string, AudioClip>();
        foreach (AudioClip s in sounds)
            soundFiles.Add(s.name, s);
    }

    public Sprite GetPicture(string name)
    {
        return pictureFiles[name];
    }

    public Sprite GetIcon(string name)
    {
        return iconFiles[name];
    }

    public AudioClip GetSound(string name)
    {
        return soundFiles[name];
    }
}
