/*
 * Builds a two-page grid of skin buttons, tracks which skin is selected and which are unlocked,
 * and runs a gem-priced roulette that unlocks one locked skin on the current page. Unlock flags
 * live in PlayerPrefs under each skin's name (1 means unlocked), and the chosen skin lives under
 * "skin". Buttons are named after their skins, so every lookup goes by name. Start builds the
 * buttons, RefreshSkins repaints them after each change, and Update slides the content toward the
 * page picked by a swipe. TextCounterController counts a Text label from one integer to another.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ShopController : MonoBehaviour
{
	/// <summary>
	/// The name is both the button's GameObject name and the PlayerPrefs key for the skin's unlock
	/// flag, so names must be unique across both arrays.
	/// </summary>
	[Serializable]
	public class Skin
	{
		public Material mat;

		public Sprite icon;

		public string name;
	}

	public Transform pageIndicators;

	public Skin[] skins;

	public Skin[] skins2;

	public GameObject shopButtonPrefab;

	/// <summary>
	/// 1-based copy of selectedPack, rewritten whenever the page changes.
	/// </summary>
	public int packId = 1;

	private List<GameObject> buttons;

	private List<GameObject> buttons2;

	private string selectedSkin = "Paper";

	private int packs = 2;

	private RectTransform content;

	/// <summary>
	/// Overwritten with 1000 in Start before any layout uses it.
	/// </summary>
	private float packSize = 800f;

	private float targetContentPosition;

	private int rouletteCounter;

	private int rouletteSkinPointer;

	private List<GameObject> rouletteButtons;

	private GameObject selectedRouletteButton;

	private int selectedPack;

	private float startX;

	public void RefreshSelectedSkin(bool init = false)
	{
		// If nothing is saved yet, the first skin of the first pack is used, which Awake always
		// marks as unlocked.
		selectedSkin = PlayerPrefs.GetString("skin", skins[0].name);
		selectedPack = GetSkinPackIdByName(selectedSkin);
		packId = selectedPack + 1;
		// During Awake the content and buttons do not exist yet, so the page layout and indicator
		// refresh are skipped.
		if (!init)
		{
			RefreshContentTargetPos(true);
			FlushPages();
		}
	}

	/// <summary>
	/// Returns 0 for the first array, 1 for the second, and 0 for an unknown name.
	/// </summary>
	private int GetSkinPackIdByName(string query)
	{
		for (int i = 0; i < skins.Length; i++)
		{
			if (skins[i].name.Equals(query))
			{
				return 0;
			}
		}
		for (int j = 0; j < skins2.Length; j++)
		{
			if (skins2[j].name.Equals(query))
			{
				return 1;
			}
		}
		return 0;
	}

	private void Awake()
	{
		// The first skin is re-unlocked on every load, so at least one skin is always usable.
		PlayerPrefs.SetInt(skins[0].name, 1);
		RefreshSelectedSkin(true);
	}

	private void Start()
	{
		packSize = 1000f;
		buttons = new List<GameObject>();
		buttons2 = new List<GameObject>();
		content = transform.GetChild(0).GetChild(0).GetComponent<RectTransform>();
		Vector2 sizeDelta = content.sizeDelta;
		sizeDelta.x = packSize * packs;
		content.sizeDelta = sizeDelta;
		for (int j = 0; j < packs; j++)
		{
			Skin[] packSkins = (j == 0) ? skins : skins2;
			List<GameObject> packButtons = (j == 0) ? buttons : buttons2;
			for (int i = 0; i < packSkins.Length; i++)
			{
				GameObject button = Instantiate(shopButtonPrefab);
				packButtons.Add(button);
				Transform iconHolder = button.transform.GetChild(0);
				button.name = packSkins[i].name;
				button.transform.SetParent(transform.GetChild(0).GetChild(0));
				// Four columns 150 apart and rows 135 apart, centred in page j. For example, with
				// j = 0 and i = 5: x = -1000 + 500 + 0 - 220 + 150 = -570 and y = -90 - 135 =
				// -225.
				button.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-packSize + packSize / 2f + packSize * j - 220f + 150 * (i % 4), -90 - 135 * (i / 4), 0f);
				button.GetComponent<RectTransform>().localScale = new Vector3(0.85f, 0.85f, 1f);
				button.GetComponent<RectTransform>().localRotation = Quaternion.Euler(Vector3.zero);
				iconHolder.GetComponent<Image>().sprite = packSkins[i].icon;
				// Captures this iteration's button, so each listener reports its own name.
				button.GetComponent<Button>().onClick.AddListener(delegate
				{
					SkinClicked(button.name);
				});
			}
		}
		RefreshSkins();
		RefreshContentTargetPos(true);
	}

	/// <summary>
	/// Falls back to the first skin when the name is unknown, so it never returns null.
	/// </summary>
	private Skin GetSkinByName(string query)
	{
		Skin result = skins[0];
		for (int i = 0; i < skins.Length; i++)
		{
			if (skins[i].name.Equals(query))
			{
				return skins[i];
			}
		}
		for (int j = 0; j < skins2.Length; j++)
		{
			if (skins2[j].name.Equals(query))
			{
				return skins2[j];
			}
		}
		return result;
	}

	private bool SkinUnlocked(string name)
	{
		return Camera.main.GetComponent<GameController>().pressBuild || PlayerPrefs.GetInt(name, 0) == 1;
	}

	private void OnEnable()
	{
		RefreshSelectedSkin();
		RefreshSkins();
	}

	private void RefreshSkins()
	{
		// OnEnable can run before Start has built the buttons.
		if (buttons == null)
		{
			return;
		}
		int totalUnlocked = 0;
		for (int j = 0; j < packs; j++)
		{
			List<GameObject> packButtons = (j == 0) ? buttons : buttons2;
			int packUnlocked = 0;
			foreach (GameObject item in packButtons)
			{
				bool unlocked = SkinUnlocked(item.name);
				bool selected = selectedSkin.Equals(item.name);
				// Only the selected button gets a visible frame: white if it is unlocked, grey if
				// not.
				item.GetComponent<Image>().color = (selected ? (unlocked ? Color.white : Color.grey) : Color.clear);
				if (selected)
				{
					// Remembered so that the first roulette tick clears this highlight before
					// moving on.
					selectedRouletteButton = item;
				}
				item.transform.localScale = new Vector3(0.85f, 0.85f, 1f);
				if (!unlocked)
				{
					// A locked skin's icon is dimmed and the button's second child is shown.
					item.transform.GetChild(0).gameObject.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.75f);
					item.transform.GetChild(1).gameObject.SetActive(true);
				}
				else
				{
					item.transform.GetChild(0).gameObject.GetComponent<Image>().color = Color.white;
					item.transform.GetChild(1).gameObject.SetActive(false);
				}
				if (unlocked)
				{
					packUnlocked++;
				}
			}
			// Counts are sent to analytics on every refresh, once for each pack and once for the
			// total.
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("skinsunlocked_pack" + (j + 1), packUnlocked);
			totalUnlocked += packUnlocked;
		}
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("skinsunlocked_total", totalUnlocked);
	}

	private void SkinClicked(string name)
	{
		Skin skin = GetSkinByName(name);
		bool unlocked = SkinUnlocked(name);
		// Taps on locked skins do nothing. Tapping the skin that is already selected closes the
		// shop instead.
		if (unlocked)
		{
			TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
			if (selectedSkin.Equals(name))
			{
				Camera.main.gameObject.GetComponent<GameController>().CloseShop();
				return;
			}
			selectedSkin = skin.name;
			PlayerPrefs.SetString("skin", skin.name);
			// Inside this branch unlocked is true, so the second argument is always false.
			Camera.main.gameObject.GetComponent<GameController>().ApplySkin(skin.mat, !unlocked);
			RefreshSkins();
		}
	}

	public Skin GetSelectedSkin()
	{
		return GetSkinByName(selectedSkin);
	}

	public bool CanUnlockNewSkins()
	{
		return CanUnlockNewSkinsInPack(0) || CanUnlockNewSkinsInPack(1);
	}

	public bool CanUnlockNewSkinsInPack(int packNumber)
	{
		Skin lockedSkin = GetRandomLockedInPack(packNumber);
		// Unlocking needs at least one locked skin and enough gems. Pack 1 costs twice the base
		// price, because the price is gemsPerSkin × (1 + packNumber).
		return lockedSkin != null && PlayerPrefs.GetInt("gems", 0) >= GlobalManager.GetInstance().gemsPerSkin * (1 + packNumber);
	}

	public bool CanUnlockNewSkinsInCurrentPack()
	{
		return CanUnlockNewSkinsInPack(selectedPack);
	}

	public void PrepareSkinUnlock()
	{
		// The roulette runs 29 ticks, from 29 down to 1, before the unlock fires.
		rouletteCounter = 30;
		// UI input stays off until UnlockRandomSkin turns it back on.
		Camera.main.GetComponent<GameController>().ToggleUIInput(false);
		transform.GetChild(1).gameObject.SetActive(true);
		transform.GetChild(2).gameObject.SetActive(true);
		rouletteButtons = GetAllLockedButtons();
		rouletteSkinPointer = UnityEngine.Random.Range(0, rouletteButtons.Count);
		if (rouletteButtons.Count > 1)
		{
			TickRoulette();
			return;
		}
		// With a single locked skin the animation is skipped and that skin is unlocked at once.
		selectedRouletteButton = rouletteButtons[0];
		UnlockRandomSkin();
	}

	private void TickRoulette()
	{
		TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);
		rouletteCounter--;
		rouletteSkinPointer++;
		// Wraps the pointer, so the highlight cycles through the locked buttons.
		if (rouletteSkinPointer == rouletteButtons.Count)
		{
			rouletteSkinPointer = 0;
		}
		if (selectedRouletteButton != null)
		{
			selectedRouletteButton.GetComponent<Image>().color = Color.clear;
			selectedRouletteButton.transform.localScale = new Vector3(0.85f, 0.85f, 1f);
		}
		selectedRouletteButton = rouletteButtons[rouletteSkinPointer];
		selectedRouletteButton.GetComponent<Image>().color = UnityEngine.Random.ColorHSV(0f, 1f, 0.4862745f, 0.4862745f, 0.85882354f, 0.85882354f);
		selectedRouletteButton.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
		if (rouletteCounter == 1)
		{
			Invoke("UnlockRandomSkin", 0.5f);
		}
		else
		{
			// The delay is 1/counter, capped at 0.25 s. The roulette speeds up at first (about
			// 0.034 s at 29) and slows to 0.25 s once the counter reaches 4 or less.
			Invoke("TickRoulette", Mathf.Min(1f / rouletteCounter, 0.25f));
		}
	}

	public void UnlockRandomSkin()
	{
		Camera.main.GetComponent<GameController>().ToggleUIInput(true);
		transform.GetChild(1).gameObject.SetActive(false);
		transform.GetChild(2).gameObject.SetActive(false);
		// The check covers the current page and gem balance, not the highlighted button itself.
		if (CanUnlockNewSkinsInCurrentPack())
		{
			Skin skin = GetSkinByName(selectedRouletteButton.name);
			// The flag is saved before SkinClicked runs, so SkinClicked sees the skin as unlocked
			// and selects and applies it.
			PlayerPrefs.SetInt(skin.name, 1);
			SkinClicked(skin.name);
			// For example, "Gold Star" becomes "gold_star".
			string skinId = skin.name.ToLower();
			skinId = skinId.Replace(' ', '_');
			Camera.main.gameObject.GetComponent<GameController>().RefreshGems(-GlobalManager.GetInstance().gemsPerSkin * (1 + selectedPack), "Shop", "purchase_" + skinId);
			Camera.main.gameObject.GetComponent<GameController>().RefreshUnlockSkinButtonState();
			ParticleSystem winParticle = Camera.main.gameObject.GetComponent<GameController>().winParticle;
			Vector3 position = winParticle.transform.position;
			position.y = 0f;
			winParticle.transform.position = position;
			winParticle.Play();
			TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
		}
		else
		{
			Debug.Log("cant unlock skin :CC");
		}
	}

	public List<GameObject> GetAllLockedButtons()
	{
		List<GameObject> lockedButtons = new List<GameObject>();
		// Only the page currently shown is searched.
		List<GameObject> packButtons = (selectedPack == 0) ? buttons : buttons2;
		foreach (GameObject item in packButtons)
		{
			if (!SkinUnlocked(item.name))
			{
				lockedButtons.Add(item);
			}
		}
		return lockedButtons;
	}

	public Skin GetRandomLockedInPack(int packNumber)
	{
		List<Skin> lockedSkins = new List<Skin>();
		Skin[] packSkins = (packNumber == 0) ? skins : skins2;
		foreach (Skin skin in packSkins)
		{
			if (!SkinUnlocked(skin.name))
			{
				lockedSkins.Add(skin);
			}
		}
		if (lockedSkins.Count > 0)
		{
			return lockedSkins[UnityEngine.Random.Range(0, lockedSkins.Count)];
		}
		return null;
	}

	private void FlushPages()
	{
		for (int i = 0; i < pageIndicators.childCount; i++)
		{
			pageIndicators.GetChild(i).GetComponent<Image>().color = ((i == selectedPack) ? Color.white : new Color(1f, 1f, 1f, 0.5f));
		}
		Camera.main.gameObject.GetComponent<GameController>().RefreshUnlockSkinButtonState();
		TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Medium);
	}

	private void RefreshContentTargetPos(bool force = false)
	{
		if (content == null)
		{
			return;
		}
		// Centres page selectedPack in the viewport. For example, with a width of 800 and page 1:
		// -((1000 - 800) / 2 + 1000) = -1100.
		targetContentPosition = (packSize - transform.GetComponent<RectTransform>().rect.width) / 2f + selectedPack * packSize;
		targetContentPosition *= -1f;
		if (force)
		{
			content.anchoredPosition = new Vector2(targetContentPosition, 0f);
		}
	}

	private void Update()
	{
		// While the pointer is held the content is left alone. After release it moves 8 ×
		// deltaTime of the remaining distance each frame, about 13% per frame at 60 fps.
		if (!Input.GetMouseButton(0))
		{
			content.anchoredPosition = Vector3.Lerp(content.anchoredPosition, new Vector2(targetContentPosition, 0f), Time.deltaTime * 8f);
		}
		if (Input.GetMouseButtonDown(0))
		{
			startX = Input.mousePosition.x;
		}
		if (Input.GetMouseButtonUp(0))
		{
			int previousPack = selectedPack;
			// Dragging left gives a positive delta and moves to the next page. For example, a
			// press at 600 and a release at 300 gives 300, so the direction is +1.
			float swipeDelta = startX - Input.mousePosition.x;
			int direction = (int)Mathf.Sign(swipeDelta);
			// Drags shorter than 200 px, including plain taps, keep the current page.
			if (Mathf.Abs(swipeDelta) < 200f)
			{
				direction = 0;
			}
			selectedPack += direction;
			// Clamps the page to the range 0 to packs - 1.
			if (selectedPack == packs)
			{
				selectedPack = packs - 1;
			}
			if (selectedPack < 0)
			{
				selectedPack = 0;
			}
			packId = selectedPack + 1;
			// The indicators and haptics refresh only when the page actually changes.
			if (previousPack != selectedPack)
			{
				FlushPages();
			}
		}
		RefreshContentTargetPos();
	}
}

public class SkinButtonController : MonoBehaviour
{
	public ShopController.Skin skin;

	public ShopController shopLink;

	public void Lock(bool value)
	{
	}

	private void Update()
	{
	}
}

/// <summary>
/// Shows fmt with an integer that runs from a start value to an end value.
/// </summary>
public class TextCounterController : MonoBehaviour
{
	public string fmt = "{0}";

	public float speed = 1.25f;

	private int start;

	private int counter;

	private int target;

	private bool animating;

	private float time;

	private void Start()
	{
	}

	public void Animate(int startVal, int endVal)
	{
		counter = start = startVal;
		target = endVal;
		animating = true;
		time = Time.time;
	}

	private void Update()
	{
		if (animating)
		{
			// Mathf.Lerp clamps t to 1, so the counter lands exactly on the target after 1 / speed
			// seconds (0.8 s at 1.25). The cast to int truncates the values shown along the way.
			counter = (int)Mathf.Lerp(start, target, (Time.time - time) * speed);
			GetComponent<Text>().text = string.Format(fmt, counter);
			if (counter == target)
			{
				animating = false;
			}
		}
	}
}
