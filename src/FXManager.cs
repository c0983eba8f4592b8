/*
 * Drives global shader state for the whole scene. Each frame Update eases a region look toward the
 * current level region's settings. When CameraFX runs, it queues that look along with any zones
 * added by OnPreRenderFX subscribers, blends them through BlendFXData into fxData, and FXRender
 * writes fxData to global shader properties. Lamps registered through AddLamp or UpdateLamp are
 * kept roughly ordered by player distance by a coroutine quicksort that pauses after each
 * partition. FXLights packs the nearest active lamps into fixed 32-entry shader arrays. The class
 * also cycles animated material textures and keeps shared, settings-adjusted copies of handhold
 * materials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using DarkMachine.Collections;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class FXManager : MonoBehaviour
{
	/// <summary>
	/// Steps a material's texture through a list of frames on a timer; FXManager calls Update once
	/// per LateUpdate.
	/// </summary>
	[Serializable]
	public class AnimatedTexture
	{
		public enum AnimatedTextureType
		{
			main,
			emission,
			custom
		}

		public enum AnimatedTextureOrder
		{
			forward,
			random
		}

		public string id;

		public AnimatedTextureType type;

		public AnimatedTextureOrder order;

		public string customTextureName;

		public Material material;

		public List<Texture2D> textures;

		public bool useRandomVariation;

		/// <summary>
		/// Seconds left before the next frame swap; it starts at zero, so the first Update swaps at
		/// once.
		/// </summary>
		private float countdown;

		private int currentFrame;

		public float speed = 1f;

		public float randomVariationAmount = 0.3f;

		public void Update()
		{
			if (material == null)
			{
				return;
			}
			// Tested before the decrement, so the swap happens on the call where the countdown has
			// reached zero or below; any overshoot is discarded, not carried into the next wait.
			if (countdown <= 0f)
			{
				countdown = speed;
				if (useRandomVariation)
				{
					// Random.value lies in [0,1], so this adds between -amount and +amount; with
					// speed 1 and amount 0.3 the wait falls between 0.7 and 1.3 seconds.
					countdown += (UnityEngine.Random.value - 0.5f) * randomVariationAmount * 2f;
				}
				if (order == AnimatedTextureOrder.forward)
				{
					currentFrame++;
					if (currentFrame >= textures.Count)
					{
						currentFrame = 0;
					}
				}
				else
				{
					// The int overload of Random.Range excludes its upper bound, so any index from
					// 0 to Count-1 can come up, including the current frame again.
					currentFrame = UnityEngine.Random.Range(0, textures.Count);
				}
				if (type == AnimatedTextureType.main)
				{
					material.SetTexture("_MainTex", textures[currentFrame]);
				}
				else if (type == AnimatedTextureType.emission)
				{
					material.SetTexture("_Emission", textures[currentFrame]);
				}
				else
				{
					// For the custom type, customTextureName is used directly as the shader
					// property name.
					material.SetTexture(customTextureName, textures[currentFrame]);
				}
			}
			countdown -= Time.deltaTime;
		}
	}

	/// <summary>
	/// One complete look. The affect flags mark which groups of fields BlendFXData interpolates;
	/// when the incoming data does not mark a group, that group is copied from the base data
	/// instead.
	/// </summary>
	[Serializable]
	public class FXData
	{
		public bool affectGeneral = true;

		[Header("Vertex Jitter")]
		public int roundVerts = 160;

		[Space]
		[Header("Wiggle")]
		public Vector3 worldWiggle;

		[Space]
		[Header("Dither")]
		public float ditherLevels = 32f;

		public int ditherMinimum = 4;

		public float worldBright;

		[Space]
		[Header("Lighting")]
		public float worldLightDistance = 30f;

		public float lightmapMult;

		public Vector4 worldWarp;

		public bool affectFog = true;

		[Range(1f, 32f)]
		public int fogDitherLevels = 4;

		[Range(0f, 1f)]
		public float fogDitherAmount = 0.3f;

		[Range(0f, 1f)]
		public float fogMultiplier;

		public Color fog;

		public bool affectColor = true;

		public Color worldTint = Color.white;

		public Color minCol;

		public float gamma;

		public float offset;

		[Space]
		public bool affectHSV = true;

		public Vector3 hsv = new Vector3(0f, 1f, 1f);

		[Space]
		public bool affectNoise = true;

		public Vector2 noise = Vector2.zero;

		[Space]
		public bool affectScreenWarp = true;

		public Vector4 screenWarp;

		public bool affectDust;

		public float dustMult = 1f;

		public Color dustColor = Color.grey;

		public Vector3 dustWind = Vector3.zero;

		public float dustNoise = 1f;
	}

	/// <summary>
	/// A look queued for CameraFX: blend is the lerp factor applied over the running result, and
	/// priority is its key in fxZones.
	/// </summary>
	public class FXZoneStore
	{
		public FXData data;

		public float blend;

		public byte priority;
	}

	public static FXManager fxMan;

	private CL_GameManager gMan;

	public FXData defaultLook;

	/// <summary>
	/// The level region's look; Update eases it every frame, and CameraFX queues it on every call
	/// at priority 0 with full blend.
	/// </summary>
	private static FXZoneStore regionFX = null;

	/// <summary>
	/// Refreshed from defaultLook in both LateUpdate and CameraFX.
	/// </summary>
	public static FXData defaultData;

	/// <summary>
	/// The last blended result, which FXRender pushes to the shaders.
	/// </summary>
	public static FXData fxData;

	/// <summary>
	/// Invoked by CameraFX after regionFX is queued and before blending, so subscribers can enqueue
	/// their own zones for the camera being rendered.
	/// </summary>
	public static Action<Camera> OnPreRenderFX;

	/// <summary>
	/// Each CameraFX call empties this queue, so zones must be queued again for every render.
	/// </summary>
	public static PriorityQueue<FXZoneStore, byte> fxZones = new PriorityQueue<FXZoneStore, byte>();

	public static bool showFog = true;

	public static bool fullBright = false;

	/// <summary>
	/// lights and lightHash are kept in step by AddLamp and DeleteLamp; the hash gives UpdateLamp a
	/// constant-time membership check, and the list holds the sort order.
	/// </summary>
	private List<CL_Lamp> lights = new List<CL_Lamp>();

	private HashSet<CL_Lamp> lightHash = new HashSet<CL_Lamp>();

	/// <summary>
	/// Fixed at 32 slots and written to the shader arrays by FXLights; slots without a lamp are
	/// zeroed.
	/// </summary>
	private Vector4[] lampInfo = new Vector4[32];

	private Vector4[] lampColor = new Vector4[32];

	private Vector4[] lampDirections = new Vector4[32];

	private Vector4[] lampEffects = new Vector4[32];

	public List<AnimatedTexture> animatedTextures = new List<AnimatedTexture>();

	private static List<Material> handholdMaterials;

	private static Dictionary<string, Material> handholdMaterialDict;

	private static Dictionary<string, Material> handholdOriginalMaterialDict;

	private static Texture2D whiteTex;

	public Texture2D corruptionTexture;

	public float corruptionHeight;

	public Texture2D ditherTexture;

	public void SetMapVars(Color fC, Color sC, Color fmC, Texture2D mG, Color sT, Color sB, float fH, float fF, Color wT, Color cT)
	{
		Shader.SetGlobalVectorArray("_LIGHT", lampInfo);
		Shader.SetGlobalVectorArray("_LIGHTCOL", lampColor);
		defaultData.worldTint = wT;
	}

	private void Awake()
	{
		// fxMan and fxData are set before the FXRender call below, because FXRender reads both.
		gMan = CL_GameManager.gMan;
		OnPreRenderFX = null;
		regionFX = new FXZoneStore();
		regionFX.data = new FXData();
		corruptionHeight = -50000f;
		fxMan = this;
		defaultData = defaultLook;
		fxData = new FXData();
		fxData = defaultData;
		// In edit mode the existing list is kept; in play mode it is emptied.
		if (lights == null)
		{
			lights = new List<CL_Lamp>();
		}
		else if (Application.isPlaying)
		{
			lights.Clear();
		}
		FXRender();
		FXLights(Camera.main);
		// Restarts the background sort that orders lights by player distance.
		StopAllCoroutines();
		StartCoroutine(QuickSortLoop());
		fullBright = false;
		showFog = true;
		if (Application.isPlaying)
		{
			CommandConsole.AddCommand("fullbright", Fullbright, true);
		}
	}

	private void Update()
	{
		if (regionFX == null)
		{
			regionFX = new FXZoneStore();
			regionFX.data = new FXData();
		}
		// Each frame the region look moves a deltaTime fraction of the remaining gap toward its
		// target; at 60 fps that is about 1.7% per frame, which gives a gradual fade. If a region
		// exists but useCustomFXSettings is off, the look is left unchanged; it eases back to
		// defaultData only when no region is found.
		if (WorldLoader.instance != null && WorldLoader.instance.GetCurrentLevel() != null && WorldLoader.instance.GetCurrentLevel().level != null && WorldLoader.instance.GetCurrentLevel().level.region != null)
		{
			if (WorldLoader.instance.GetCurrentLevel().level.region.useCustomFXSettings)
			{
				regionFX.data = BlendFXData(regionFX.data, WorldLoader.instance.GetCurrentLevel().level.region.fxData, Time.deltaTime);
			}
		}
		else
		{
			regionFX.data = BlendFXData(regionFX.data, defaultData, Time.deltaTime);
		}
		// Set every frame, so regionFX always blends in fully over the fresh base at the lowest
		// key.
		regionFX.blend = 1f;
		regionFX.priority = 0;
	}

	private void OnRenderObject()
	{
		if (Application.isPlaying)
		{
			FXLights(Camera.main);
		}
	}

	/// <summary>
	/// Starts from a fresh FXData and folds in every queued zone in dequeue order, lerping each one
	/// over the running result by its own blend. For example, a zone with fogMultiplier 1 and blend
	/// 0.5 over a running value of 0.2 gives 0.6.
	/// </summary>
	public static void CameraFX(Camera camera)
	{
		if (fxMan != null)
		{
			defaultData = fxMan.defaultLook;
		}
		// Queued on every call because the loop below empties fxZones.
		fxZones.Enqueue(regionFX, regionFX.priority);
		if ((object)OnPreRenderFX != null)
		{
			OnPreRenderFX(camera);
		}
		FXData fXData = new FXData();
		while (fxZones.Count > 0)
		{
			FXZoneStore fXZoneStore = fxZones.Dequeue();
			fXData = BlendFXData(fXData, fXZoneStore.data, fXZoneStore.blend);
		}
		fxData = fXData;
		FXRender();
	}

	/// <summary>
	/// Time.unscaledTime ignores Time.timeScale, so shaders that read _UNSCALEDTIME keep advancing
	/// while the game's time scale changes.
	/// </summary>
	[ExecuteAlways]
	private void LateUpdate()
	{
		defaultData = defaultLook;
		Shader.SetGlobalFloat("_UNSCALEDTIME", Time.unscaledTime);
		foreach (AnimatedTexture animatedTexture in animatedTextures)
		{
			animatedTexture.Update();
		}
	}

	/// <summary>
	/// Takes lamps in list order, which the background sort keeps near to far from the player, so
	/// the nearest lamps in range tend to fill the slots first. Outside play mode the filter admits
	/// no lamps, so every slot ends up zero.
	/// </summary>
	private void FXLights(Camera camera)
	{
		int lampSlots = lampInfo.Length;
		CL_Lamp[] nearLamps = new CL_Lamp[lampSlots];
		int lampCount = 0;
		lights.RemoveAll((CL_Lamp lamp) => lamp == null);
		foreach (CL_Lamp light in lights)
		{
			// Stops at lampSlots - 1, so at most 31 lamps are packed and the last slot always stays
			// zero.
			if (lampCount >= lampSlots - 1)
			{
				break;
			}
			// The range test uses defaultLook.worldLightDistance (30 by default), not the blended
			// fxData, so zones cannot change which lamps qualify.
			if (light.lampActive && light.enabled && light.gameObject.activeInHierarchy && Application.isPlaying && Vector3.Distance(camera.transform.position, light.transform.position) < defaultLook.worldLightDistance)
			{
				nearLamps[lampCount] = light;
				lampCount++;
			}
		}
		for (int i = 0; i < lampSlots; i++)
		{
			// Slots past lampCount are null and are zeroed here, so a lamp packed on an earlier
			// frame does not linger.
			if (nearLamps.Length > i && nearLamps[i] != null)
			{
				CL_Lamp lamp = nearLamps[i];
				// Slot layout: _LIGHT holds position and current range; _LIGHTCOL holds rgb with
				// intensity times fade in w; _LIGHTDIR holds forward and angle; _LIGHTFX holds
				// lightmap bypass, attenuation and emissive multiplier.
				if (lamp.lampActive && lamp.gameObject.activeInHierarchy && lamp.enabled)
				{
					lampInfo[i].x = lamp.transform.position.x;
					lampInfo[i].y = lamp.transform.position.y;
					lampInfo[i].z = lamp.transform.position.z;
					lampInfo[i].w = lamp.curRange;
					lampColor[i] = lamp.color;
					lampColor[i].w = lamp.GetCurrentIntensity() * lamp.GetFade();
					Vector3 forward = lamp.transform.forward;
					lampDirections[i].x = forward.x;
					lampDirections[i].y = forward.y;
					lampDirections[i].z = forward.z;
					lampDirections[i].w = lamp.angle;
					lampEffects[i].x = lamp.bypassLightmap;
					lampEffects[i].y = lamp.attentuation;
					lampEffects[i].z = lamp.emissiveMult;
					lampEffects[i].w = 0f;
				}
				else
				{
					lampInfo[i] = new Vector4(0f, 0f, 0f, 0f);
					lampColor[i] = new Vector4(0f, 0f, 0f, 0f);
					lampDirections[i] = new Vector4(0f, 0f, 0f, 0f);
					lampEffects[i] = new Vector4(0f, 0f, 0f, 0f);
				}
			}
			else
			{
				lampInfo[i] = new Vector4(0f, 0f, 0f, 0f);
				lampColor[i] = new Vector4(0f, 0f, 0f, 0f);
				lampDirections[i] = new Vector4(0f, 0f, 0f, 0f);
				lampEffects[i] = new Vector4(0f, 0f, 0f, 0f);
			}
		}
		Shader.SetGlobalVectorArray("_LIGHT", lampInfo);
		Shader.SetGlobalVectorArray("_LIGHTCOL", lampColor);
		Shader.SetGlobalVectorArray("_LIGHTDIR", lampDirections);
		Shader.SetGlobalVectorArray("_LIGHTFX", lampEffects);
	}

	/// <summary>
	/// With no main camera nothing is written. A null fxData is replaced with defaults, but those
	/// defaults are pushed only on the next call.
	/// </summary>
	public static void FXRender()
	{
		if (Camera.main == null)
		{
			return;
		}
		if (fxData == null)
		{
			fxData = new FXData();
			return;
		}
		Shader.SetGlobalInt("_ROUND", fxData.roundVerts);
		Shader.SetGlobalInt("_DITHERLEVELS", Mathf.RoundToInt(fxData.ditherLevels));
		Shader.SetGlobalFloat("_FOGDITHERAMOUNT", fxData.fogDitherAmount);
		Shader.SetGlobalInt("_FOGDITHERLEVELS", fxData.fogDitherLevels);
		Shader.SetGlobalFloat("_LIGHTMAPMULT", fxData.lightmapMult);
		if (fxMan != null)
		{
			Shader.SetGlobalFloat("_CORRUPTHEIGHT", fxMan.corruptionHeight);
			Shader.SetGlobalTexture("_DITHERTEXTURE", fxMan.ditherTexture);
		}
		Shader.SetGlobalVector("_WORLDWIGGLE", fxData.worldWiggle);
		Shader.SetGlobalVector("_WORLDWARP", fxData.worldWarp);
		Vector4 value = new Vector4(fxData.fog.r, fxData.fog.g, fxData.fog.b, fxData.fogMultiplier);
		if (showFog)
		{
			Shader.SetGlobalVector("_FOG", value);
		}
		else
		{
			Shader.SetGlobalVector("_FOG", Vector4.zero);
		}
		// Fullbright overrides brightness and the dither floor at the shader level only and leaves
		// fxData untouched.
		if (fullBright)
		{
			Shader.SetGlobalFloat("_WORLDBRIGHT", 2f);
			Shader.SetGlobalInt("_DITHERMINIMUM", 100);
			Shader.SetGlobalFloat("_FULLBRIGHT", 1f);
		}
		else
		{
			Shader.SetGlobalFloat("_WORLDBRIGHT", fxData.worldBright);
			Shader.SetGlobalInt("_DITHERMINIMUM", fxData.ditherMinimum);
			Shader.SetGlobalFloat("_FULLBRIGHT", 0f);
		}
		Shader.SetGlobalVector("_HSV", fxData.hsv);
		Shader.SetGlobalVector("_NOISE", fxData.noise);
		Shader.SetGlobalVector("_SCREENWARP", fxData.screenWarp);
		Shader.SetGlobalFloat("_OFFSET", fxData.offset);
		Shader.SetGlobalVector("_WORLDMIN", fxData.minCol);
		Shader.SetGlobalVector("_WORLDTINT", fxData.worldTint);
		// In play mode the player's brightness setting replaces the editor base of 1: brightness
		// 1.2 plus gamma -0.1 sends 1.1. When settings is null, _GAMMA keeps its previous value.
		if (Application.isPlaying)
		{
			if (SettingsManager.settings != null)
			{
				Shader.SetGlobalFloat("_GAMMA", SettingsManager.settings.brightness + fxData.gamma);
			}
		}
		else
		{
			Shader.SetGlobalFloat("_GAMMA", 1f + fxData.gamma);
		}
		FX_PlayerDust.SetDustAmount(fxData.dustMult);
		FX_PlayerDust.SetDustColor(fxData.dustColor);
		FX_PlayerDust.SetDustWind(fxData.dustWind, fxData.dustNoise);
	}

	/// <summary>
	/// Adding the same lamp again does nothing, and its position in the list is left as it is.
	/// </summary>
	public void UpdateLamp(CL_Lamp z)
	{
		if (!lightHash.Contains(z))
		{
			AddLamp(z);
		}
	}

	public void AddLamp(CL_Lamp z)
	{
		if (!lights.Contains(z))
		{
			lights.Add(z);
			lightHash.Add(z);
		}
	}

	public void DeleteLamp(CL_Lamp z)
	{
		if (lights.Contains(z))
		{
			lights.Remove(z);
			lightHash.Remove(z);
		}
	}

	/// <summary>
	/// Moves the lamp to the first slot FXLights considers, until the background sort moves it
	/// again; membership is unchanged, so lightHash is not touched.
	/// </summary>
	public void MoveLampToFrontOfQueue(CL_Lamp z)
	{
		if (lights.Contains(z) && lights.IndexOf(z) != 0)
		{
			lights.Remove(z);
			lights.Insert(0, z);
		}
	}

	/// <summary>
	/// Lomuto partition by player distance. Lamps closer than the pivot (the last element) move to
	/// the front, the pivot is placed right after them, and its index is returned. Example with
	/// distances [5,2,8,4]: the lamp at 2 moves to index 0, then the pivot swaps into index 1,
	/// giving [2,4,8,5] and a return value of 1.
	/// </summary>
	private int partition(List<CL_Lamp> arr, int low, int high)
	{
		// The list can shrink while the sort is paused between frames; returning high skips this
		// range, and each recursive call checks its own bounds the same way.
		if (high >= arr.Count)
		{
			return high;
		}
		CL_Lamp pivot = arr[high];
		int lastCloser = low - 1;
		for (int i = low; i < high; i++)
		{
			// Outside play mode, or without a game manager, no lamp counts as closer, so the pivot
			// is simply swapped into index low.
			if (Application.isPlaying && gMan != null && gMan.PlayerDistance(arr[i].transform.position) < gMan.PlayerDistance(pivot.transform.position))
			{
				lastCloser++;
				CL_Lamp value = arr[lastCloser];
				arr[lastCloser] = arr[i];
				arr[i] = value;
			}
		}
		CL_Lamp displaced = arr[lastCloser + 1];
		arr[lastCloser + 1] = arr[high];
		arr[high] = displaced;
		return lastCloser + 1;
	}

	/// <summary>
	/// Runs for the life of the component. A list of more than 1000 lamps is left unsorted and
	/// checked again at the end of each frame.
	/// </summary>
	private IEnumerator QuickSortLoop()
	{
		while (true)
		{
			if (lights.Count > 1000)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				// Yielding the nested enumerator makes Unity run it as a coroutine and wait for it
				// to finish, so one full sort pass completes before the next one starts.
				yield return QuickSortByDistance(lights, 0, lights.Count - 1);
			}
		}
	}

	/// <summary>
	/// Waits a frame after each partition, so one pass is spread over many frames; lamps appended
	/// during a pass lie beyond high and are sorted only on the next pass.
	/// </summary>
	private IEnumerator QuickSortByDistance(List<CL_Lamp> arr, int low, int high)
	{
		if (low < high)
		{
			int pi = partition(arr, low, high);
			yield return new WaitForEndOfFrame();
			yield return QuickSortByDistance(arr, low, pi - 1);
			yield return QuickSortByDistance(arr, pi + 1, high);
		}
	}

	/// <summary>
	/// Returns a new FXData and leaves both inputs unmodified; a null input gives null. For each
	/// group, if d2 marks it, the fields are lerped from d1 to d2 by blend, which the Lerp calls
	/// clamp to 0..1. Otherwise, if d1 marks it, d1's values are copied. Otherwise the group keeps
	/// FXData's initial values, including the initial value of its flag.
	/// </summary>
	public static FXData BlendFXData(FXData d1, FXData d2, float blend)
	{
		if (d1 == null || d2 == null)
		{
			return null;
		}
		FXData fXData = new FXData();
		if (d2.affectGeneral)
		{
			fXData.ditherLevels = Mathf.Lerp(d1.ditherLevels, d2.ditherLevels, blend);
			// Integer fields are lerped as floats and then truncated: ditherMinimum from 4 to 8 at
			// 0.5 gives 6, but from 4 to 5 at 0.9 gives 4.9, which truncates to 4.
			fXData.ditherMinimum = (int)Mathf.Lerp(d1.ditherMinimum, d2.ditherMinimum, blend);
			fXData.roundVerts = (int)Mathf.Lerp(d1.roundVerts, d2.roundVerts, blend);
			fXData.worldBright = Mathf.Lerp(d1.worldBright, d2.worldBright, blend);
			fXData.worldWiggle = Vector3.Lerp(d1.worldWiggle, d2.worldWiggle, blend);
			fXData.worldWarp = Vector4.Lerp(d1.worldWarp, d2.worldWarp, blend);
			fXData.lightmapMult = Mathf.Lerp(d1.lightmapMult, d2.lightmapMult, blend);
			fXData.affectGeneral = true;
		}
		else if (d1.affectGeneral)
		{
			fXData.ditherLevels = d1.ditherLevels;
			fXData.ditherMinimum = d1.ditherMinimum;
			fXData.roundVerts = d1.roundVerts;
			fXData.worldBright = d1.worldBright;
			fXData.worldWiggle = d1.worldWiggle;
			fXData.worldWarp = d1.worldWarp;
			fXData.lightmapMult = d1.lightmapMult;
			fXData.affectGeneral = true;
		}
		if (d2.affectColor)
		{
			fXData.minCol = Color.Lerp(d1.minCol, d2.minCol, blend);
			fXData.worldTint = Color.Lerp(d1.worldTint, d2.worldTint, blend);
			fXData.gamma = Mathf.Lerp(d1.gamma, d2.gamma, blend);
			fXData.offset = Mathf.Lerp(d1.offset, d2.offset, blend);
			fXData.affectColor = true;
		}
		else if (d1.affectColor)
		{
			fXData.minCol = d1.minCol;
			fXData.worldTint = d1.worldTint;
			fXData.gamma = d1.gamma;
			fXData.offset = d1.offset;
			fXData.affectColor = true;
		}
		if (d2.affectFog)
		{
			fXData.fog = Color.Lerp(d1.fog, d2.fog, blend);
			fXData.fogMultiplier = Mathf.Lerp(d1.fogMultiplier, d2.fogMultiplier, blend);
			fXData.fogDitherAmount = Mathf.Lerp(d1.fogDitherAmount, d2.fogDitherAmount, blend);
			fXData.fogDitherLevels = (int)Mathf.Lerp(d1.fogDitherLevels, d2.fogDitherLevels, blend);
			fXData.affectFog = true;
		}
		else if (d1.affectFog)
		{
			fXData.fog = d1.fog;
			fXData.fogMultiplier = d1.fogMultiplier;
			fXData.fogDitherAmount = d1.fogDitherAmount;
			fXData.fogDitherLevels = d1.fogDitherLevels;
			fXData.affectFog = true;
		}
		if (d2.affectHSV)
		{
			fXData.hsv = Vector3.Lerp(d1.hsv, d2.hsv, blend);
			fXData.affectHSV = true;
		}
		else if (d1.affectHSV)
		{
			fXData.hsv = d1.hsv;
			fXData.affectHSV = true;
		}
		if (d2.affectNoise)
		{
			fXData.noise = Vector2.Lerp(d1.noise, d2.noise, blend);
			fXData.affectNoise = true;
		}
		else if (d1.affectNoise)
		{
			fXData.noise = d1.noise;
			fXData.affectNoise = true;
		}
		if (d2.affectScreenWarp)
		{
			fXData.screenWarp = Vector4.Lerp(d1.screenWarp, d2.screenWarp, blend);
			fXData.affectScreenWarp = true;
		}
		else if (d1.affectScreenWarp)
		{
			fXData.screenWarp = d1.screenWarp;
			fXData.affectScreenWarp = true;
		}
		if (d2.affectDust)
		{
			fXData.dustMult = Mathf.Lerp(d1.dustMult, d2.dustMult, blend);
			fXData.dustColor = Color.Lerp(d1.dustColor, d2.dustColor, blend);
			fXData.dustWind = Vector3.Lerp(d1.dustWind, d2.dustWind, blend);
			fXData.dustNoise = Mathf.Lerp(d1.dustNoise, d2.dustNoise, blend);
			fXData.affectDust = true;
		}
		else if (d1.affectDust)
		{
			fXData.dustMult = d1.dustMult;
			fXData.dustColor = d1.dustColor;
			fXData.dustWind = d1.dustWind;
			fXData.dustNoise = d1.dustNoise;
			fXData.affectDust = true;
		}
		return fXData;
	}

	/// <summary>
	/// Console handler. With no argument it toggles fullbright; otherwise the first argument must
	/// pass bool.TryParse, which accepts true or false in any letter case. Fog is hidden while
	/// fullbright is on and shown again when it is switched off.
	/// </summary>
	public static void Fullbright(string[] args)
	{
		if (args.Length == 0)
		{
			fullBright = !fullBright;
		}
		else
		{
			if (!bool.TryParse(args[0], out var _))
			{
				CommandConsole.Log("Unable to parse " + args[0] + " arg needs to be a boolean (true/false/0/1).", false);
				return;
			}
			fullBright = Convert.ToBoolean(args[0]);
		}
		CommandConsole.Log("Fullbright set to " + fullBright.ToString(), false);
		showFog = !fullBright;
	}

	/// <summary>
	/// Returns one shared copy per source material name and creates it on the first request. A
	/// later material with the same name gets that existing copy, not a copy of itself. Every new
	/// copy triggers a settings pass over all copies.
	/// </summary>
	public static Material GetSharedHandholdMaterial(Material m)
	{
		// The three collections are created together, so checking one is enough to cover all
		// three.
		if (handholdMaterialDict == null)
		{
			handholdMaterialDict = new Dictionary<string, Material>();
			handholdOriginalMaterialDict = new Dictionary<string, Material>();
			handholdMaterials = new List<Material>();
		}
		if (handholdMaterialDict.ContainsKey(m.name))
		{
			return handholdMaterialDict[m.name];
		}
		Material material = new Material(m);
		handholdMaterialDict.Add(m.name, material);
		handholdOriginalMaterialDict.Add(m.name, m);
		handholdMaterials.Add(material);
		UpdateHandholdMaterialSettings();
		Debug.Log("Added new Handhold Material - " + m.name + " -- " + m.shader.name);
		return handholdMaterialDict[m.name];
	}

	/// <summary>
	/// Values are always read from the source materials, so switching a setting off restores the
	/// original look on the copies. Copies using any other shader are left unchanged, and nothing
	/// happens before the first GetSharedHandholdMaterial call.
	/// </summary>
	public static void UpdateHandholdMaterialSettings()
	{
		if (handholdMaterials == null || handholdOriginalMaterialDict == null)
		{
			return;
		}
		foreach (Material handholdMaterial in handholdMaterials)
		{
			if (handholdOriginalMaterialDict.ContainsKey(handholdMaterial.name) && !(handholdMaterial.shader.name != "Dark Machine/SHDR_Base"))
			{
				Material material = handholdOriginalMaterialDict[handholdMaterial.name];
				float @float = material.GetFloat("_EmissionMultiplier");
				float float2 = material.GetFloat("_Shimmer");
				float float3 = material.GetFloat("_ShimmerOver");
				float float4 = material.GetFloat("_ShimmerOffset");
				Color color = material.GetColor("_ShimmerColor");
				// In high-visibility mode, copies of emissive sources are raised to 8 and copies
				// of non-emissive sources get a faint 0.25.
				if (SettingsManager.settings.handholdHighVis)
				{
					if (@float > 0f)
					{
						handholdMaterial.SetFloat("_EmissionMultiplier", 8f);
					}
					else
					{
						handholdMaterial.SetFloat("_EmissionMultiplier", 0.25f);
					}
				}
				else
				{
					handholdMaterial.SetFloat("_EmissionMultiplier", @float);
				}
				if (SettingsManager.settings.extraHandholdShimmer)
				{
					handholdMaterial.SetFloat("_ShimmerOver", 3f);
					// Shimmer rises by 0.2 and is capped at 1, so 0.5 becomes 0.7 and 0.9 becomes
					// 1; the shimmer colour moves 90% of the way toward a warm orange.
					handholdMaterial.SetFloat("_Shimmer", Mathf.Min(float2 + 0.2f, 1f));
					handholdMaterial.SetColor("_ShimmerColor", Color.Lerp(color, new Color(1f, 0.7f, 0.4f), 0.9f));
					handholdMaterial.SetFloat("_ShimmerOffset", 0f);
					handholdMaterial.SetFloat("_ShimmerTextureMix", 0.95f);
				}
				else
				{
					handholdMaterial.SetFloat("_ShimmerOver", float3);
					handholdMaterial.SetFloat("_Shimmer", float2);
					handholdMaterial.SetColor("_ShimmerColor", color);
					handholdMaterial.SetFloat("_ShimmerOffset", float4);
					handholdMaterial.SetFloat("_ShimmerTextureMix", 1f);
				}
			}
		}
	}
}
