/*
 * Keeps a single persistent object that starts the Steamworks client, runs its callbacks every
 * frame and shuts it down once. Extra copies destroy themselves in Awake. initialized is set even
 * when Init throws, while connected records whether Init succeeded. The static Shutdown uses
 * hasShutdown so that repeated calls do nothing after the first. It also converts Steam images to
 * Unity textures and fetches avatars.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Steamworks.Data;
using Steamworks;

public class SteamManager : MonoBehaviour
{
    public static bool initialized;
    public static SteamManager instance;
    public static bool hasShutdown;
    public static bool connected;

    private const uint SteamAppId = 0u; // placeholder: store app id

    private void Awake()
    {
        if (SteamManager.instance != null && SteamManager.instance != this)
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }
        else
        {
            UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
            SteamManager.instance = this;
            SteamManager.initialized = true;
            try
            {
                Steamworks.SteamClient.Init(SteamAppId, true);
                SteamManager.connected = true;
            }
            catch (System.Exception ex)
            {
                SteamManager.connected = false;
                Debug.Log(ex.Message);
            }

        }
    }

    private void Update() => SteamClient.RunCallbacks();

    private void OnDestroy()
    {
        // Only the registered instance shuts the client down. Destroyed duplicates leave it
        // running.
        if (!(SteamManager.instance == this))
            return;
        SteamManager.Shutdown();
    }

    public static void Shutdown()
    {
        if (SteamManager.hasShutdown)
            return;
        SteamManager.hasShutdown = true;
        SteamClient.RunCallbacks();
        SteamClient.Shutdown();
    }

    public static Texture2D ConvertSteamIcon(Steamworks.Data.Image image)
    {
        Texture2D texture2d = new Texture2D((int)image.Width, (int)image.Height, TextureFormat.ARGB32, false);
        texture2d.filterMode = FilterMode.Trilinear;
        for (int x = 0; x < image.Width; ++x)
        {
            for (int y = 0; y < image.Height; ++y)
            {
                Steamworks.Data.Color pixel = image.GetPixel(x, y);
                // Rows are written flipped, so y = 0 lands on the texture's last row; with height
                // 64 it goes to row 63. Each byte channel is divided by 255 to give 0–1.
                texture2d.SetPixel(x, (int)image.Height - 1 - y, new UnityEngine.Color((float)pixel.r / byte.MaxValue, (float)pixel.g / byte.MaxValue, (float)pixel.b / byte.MaxValue, (float)pixel.a / byte.MaxValue));
            }
        }
        texture2d.Apply();
        return texture2d;
    }

    public static async Task<Steamworks.Data.Image?> GetAvatar(SteamId targetID)
    {
        try
        {
            return await SteamFriends.GetLargeAvatarAsync(targetID);
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex);
            // On failure the exception is logged and an empty nullable is returned, so callers
            // must check HasValue.
            return new Steamworks.Data.Image?();
        }
    }
}
