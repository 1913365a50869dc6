/*
 * Runs a paged tab view. Each Transform in tabcontents holds one page per child, and page i is
 * laid out i canvas widths to the right and slid into view with DOTween when tab button i, an
 * indicator arrow or a horizontal swipe selects it. Start may build transparent swipe catchers,
 * then InitializeTab gathers buttons, sprites and indicators once and starts ISetTabPosition,
 * which waits two frames before placing pages. Every selection path ends in OnClickTab(index,
 * speed), which updates the tab sprites, slides the pages, stores currentTabIndex and raises
 * onChange and OnTabChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class TabController : MonoBehaviour
{
	/// <summary>
	/// Horizontal stride between pages, read from the rect of the object named "Canvas" by
	/// ISetTabPosition and again on every OnClickTab.
	/// </summary>
	private float canvaswidth;

	/// <summary>
	/// -1 means nothing is selected yet, and ISetTabPosition turns it into 0 before the first
	/// OnClickTab; a value set beforehand picks the page shown first.
	/// </summary>
	public int currentTabIndex = -1;

	public GameObject tabparent;

	/// <summary>
	/// Child i of each container is page i; the child count of the first container acts as the page
	/// count for clamping, wrapping and indicator fading.
	/// </summary>
	public List<RectTransform> tabcontents;

	/// <summary>
	/// List position is the page index a button opens; if the list is left empty, InitializeTab
	/// fills it from the child named "Tabs".
	/// </summary>
	public List<Button> tabs;

	public Sprite tabOn;

	public Sprite tabOff;
    public UnityEngine.Events.UnityAction onClickSameTab;

	public UnityAction onChange;

	EventSystem eventsystem;

	/// <summary>
	/// The forwarding handlers skip these catchers so an event is not sent back to one of them; the
	/// list stays null when swipe setup did not run.
	/// </summary>
	List<GameObject> eventmaskobjs;

	[SerializeField]
	Image indicatorL;

	[SerializeField]
	Image indicatorR;

	//手動で初期化する場合はON
	public bool isManualInitialize;

	/// <summary>
	/// Set at the end of InitializeTab so later calls, including the one in each OnClickTab, return
	/// early.
	/// </summary>
	bool isTabInitialize;


	[SerializeField]
	bool isUseSwipeGesture = true;

	[SerializeField]
	public UnityEvent OnTabChanged = new UnityEvent();

	void Start()
	{
		// Only direct children of each page are searched by name, so a "Scroll View" nested deeper
		// does not turn swiping off.
		bool hitScrollmode = false;
		//タブページ内に"Scroll View"がある場合はスワイプを使わない

		foreach (var child in tabcontents)
		{

			for (int i = 0; i < child.childCount; i++)
			{
				if (child.GetChild(i).Find("Scroll View") != null)
				{
					hitScrollmode = true;
				}
			}
		}

		if (isUseSwipeGesture && !hitScrollmode)
		{
			InitializeSwipeGesture();
		}

		// With isManualInitialize set, other code must call InitializeTab or InitializeTabPage
		// before anything is laid out, and OnClickTab no longer calls InitializeTab either.
		if (!isManualInitialize)
		{
			InitializeTab();
		}
	}

	//Sliderとかをいじられたくないのでスワイプ用の透明オブジェクトを作る
	private void InitializeSwipeGesture()
	{
		eventmaskobjs = new List<GameObject>();
		for (int i = 0; i < tabcontents.Count; i++)
		{
			eventsystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();

			GameObject eventMaskObj = new GameObject("EventMaskObject");
			eventmaskobjs.Add(eventMaskObj);
			eventMaskObj.transform.SetParent(tabcontents[i]);
			RectTransform eventMaskRect = eventMaskObj.AddComponent<RectTransform>();
			eventMaskObj.transform.localScale = new Vector3(1, 1, 1);
			eventMaskRect.anchorMin = new Vector2(0, 0);
			eventMaskRect.anchorMax = new Vector2(1, 1);
			// Anchors are set while it is under the page container, and then it moves under this
			// object as its last child, which puts it in front of earlier siblings for drawing and
			// raycasts; position and size are then copied from the container.
			eventMaskObj.transform.SetParent(transform);
			eventMaskObj.transform.localScale = new Vector3(1, 1, 1);
			Image rayImage = eventMaskObj.AddComponent<Image>();
			// Fully transparent, but the Image is what lets raycasts hit the catcher.
			rayImage.color = new Color(0, 0, 0, 0);

			//座標を同じにしておく
			eventMaskRect.transform.position = tabcontents[i].transform.position;
			eventMaskRect.sizeDelta = tabcontents[i].sizeDelta;

			//スワイプジェスチャー
			EventTrigger.Entry clickentry = new EventTrigger.Entry();
			clickentry.eventID = EventTriggerType.PointerClick;
			clickentry.callback.AddListener((data) => { OnPointerClick(data); });

			EventTrigger.Entry beginDragEntry = new EventTrigger.Entry();
			beginDragEntry.eventID = EventTriggerType.BeginDrag;
			beginDragEntry.callback.AddListener((data) => { OnBeginDrag(data); });

			EventTrigger.Entry dragEntry = new EventTrigger.Entry();
			dragEntry.eventID = EventTriggerType.Drag;
			dragEntry.callback.AddListener((data) => { OnDrag(data); });


			EventTrigger.Entry endDragEntry = new EventTrigger.Entry();
			endDragEntry.eventID = EventTriggerType.EndDrag;
			endDragEntry.callback.AddListener((data) => { OnEndDrag(data); });

			EventTrigger trigger = eventMaskObj.AddComponent<EventTrigger>();
			trigger.triggers = new List<EventTrigger.Entry>();
			trigger.triggers.Add(clickentry);
			trigger.triggers.Add(beginDragEntry);
			trigger.triggers.Add(dragEntry);
			trigger.triggers.Add(endDragEntry);
		}
	}

	/// <summary>
	/// The first child of tabparent and the first page under "Content" are detached and used as
	/// templates, and one copy of each is made per name, so an empty list leaves both parents
	/// without them; a tab copy gets its name only if it has a child "Text".
	/// </summary>
	public void InitializeTabPage(List<string> tabname)
	{
		//テンプレートを作る
		GameObject templatetab = tabparent.transform.GetChild(0).gameObject;
		templatetab.transform.SetParent(null);

		GameObject templateTabContent = transform.Find("Content").GetChild(0).gameObject;
		templateTabContent.transform.SetParent(null);

		for (int i = 0; i < tabname.Count; i++)
		{
			//タブを作る
			GameObject tabobj = Instantiate(templatetab);
			tabobj.transform.SetParent(tabparent.transform);
			tabobj.transform.localScale = new Vector3(1, 1, 1);
			//タブの文字を設定
			if (tabobj.transform.Find("Text") != null)
			{
				tabobj.transform.Find("Text").GetComponent<Text>().text = tabname[i];
			}
			//コンテンツを作る
			GameObject tabcontent = Instantiate(templateTabContent);
			tabcontent.transform.SetParent(transform.Find("Content"));
			tabcontent.transform.localScale = new Vector3(1, 1, 1);
		}

		//タブを初期化する
		InitializeTab();
	}

	/// <summary>
	/// Buttons in tabs get a listener for their own index and a sound emitter; indicators found by
	/// the names "Indicator_L" and "Indicator_R" replace serialized ones; ISetTabPosition is
	/// started last.
	/// </summary>
	public void InitializeTab()
	{
		//前と同じオブジェクトが渡されていなかった場合は削除させ、再設定させる
		// (only while the tab parent holds fewer children than there are pages; another child under
		// it that is no tab does not count as a change)
		if (tabparent != null && tabcontents.Count == 1 && tabparent.transform.childCount < tabcontents[0].transform.childCount)
			isTabInitialize = false;

		if (isTabInitialize)
			return;

		Debug.Log("InitializeTab");

		//デフォルトの画像を検索して入れておく
		if (tabOn == null)
		{
			tabOn = Resources.Load<Sprite>("Tab/TabOn");
		}
		if (tabOff == null)
		{
			tabOff = Resources.Load<Sprite>("Tab/TabOff");
		}

		//tabs代入（Inspectorで指定されているのを優先）
		if (tabs.Count == 0)
			tabs = new List<Button>();
		// Buttons are taken from "Tabs" only when none were assigned, when it has at least one child
		// per page, and only as many as there are pages.
		if (tabs.Count == 0 && transform.Find("Tabs") != null && tabcontents[0].childCount <= transform.Find("Tabs").childCount)
		{
			//tabsが見つかればAdd
			for (int i = 0; i < tabcontents[0].transform.childCount; i++)
			{
				Button tabbutton = transform.Find("Tabs").GetChild(i).GetComponent<Button>();
				tabs.Add(tabbutton);
			}

		}

		//コンポーネント確認
		for (int i = 0; i < tabs.Count; i++)
		{
			Button button = tabs[i];
			// Copied so each listener captures its own index rather than the shared loop variable.
			int index = i;
			if (button != null)
			{
				button.onClick.AddListener(() => { OnClickTab(index); });
				button.gameObject.AddComponent<SEEmitter>().SetClip(SEController.SEType.CommonButtonTab);
			}
		}

		//もしIndicatorオブジェクトが存在していたら目印を代入
		if (transform.Find("Indicator_R") != null && transform.Find("Indicator_L") != null)
		{
			indicatorR = transform.Find("Indicator_R").GetComponent<Image>();
			indicatorL = transform.Find("Indicator_L").GetComponent<Image>();
		}
		// Both arrows bob without end: the right one moves 25 units left and back, the left one 25
		// right and back, each leg taking one second.
		if (indicatorR != null && indicatorL != null)
		{
			//常にブルブルさせとく
			indicatorR.rectTransform.DOAnchorPosX(-25, 1).SetRelative(true).SetEase(Ease.InQuad).SetLoops(-1, LoopType.Yoyo);
			indicatorL.rectTransform.DOAnchorPosX(25, 1).SetRelative(true).SetEase(Ease.InQuad).SetLoops(-1, LoopType.Yoyo);

			//ボタンの設定をしておく
			SetIndicatorToButton(indicatorL);
			SetIndicatorToButton(indicatorR);
			if (indicatorL.GetComponent<Button>() != null && indicatorR.GetComponent<Button>() != null)
			{
				SEEmitter emitterL = indicatorL.gameObject.AddComponent<SEEmitter>();
				SEEmitter emitterR = indicatorR.gameObject.AddComponent<SEEmitter>();
				emitterL.SetClip(SEController.SEType.CommonButtonLR);
				emitterR.SetClip(SEController.SEType.CommonButtonLR);
			}
		}
		isTabInitialize = true;

		StartCoroutine(ISetTabPosition());
	}

	void Update()
	{
	}

	/// <summary>
	/// Adds a Button if none exists and replaces its listeners so repeated setup leaves one; the
	/// left arrow steps one page back, any other image one forward, clamped at the ends.
	/// </summary>
	void SetIndicatorToButton(Image indicator)
	{
		if (indicator.GetComponent<Button>() == null)
			indicator.gameObject.AddComponent<Button>();
		Button indicatorButton = indicator.GetComponent<Button>();
		indicatorButton.onClick.RemoveAllListeners();
		indicatorButton.onClick.AddListener(() => {
			ChangeTabRelative(indicator.gameObject == indicatorL.gameObject ? -1 : 1);
		});
	}

	/// <summary>
	/// Passes a click to the first raycast hit, other than a catcher, that handles clicks; ignored
	/// mid-drag so a swipe is not also a click, and a hit named "Background" ends the search so
	/// nothing behind it receives it.
	/// </summary>
	public void OnPointerClick(BaseEventData data)
	{
		//ドラッグである場合
		if (isDragging)
			return;
		List<RaycastResult> hitlist = new List<RaycastResult>();
		// A fresh event at the current mouse position is built for the raycast and the forwarded
		// call; the incoming data is not used.
		PointerEventData pointerdata = new PointerEventData(EventSystem.current);
		pointerdata.position = Input.mousePosition;
		eventsystem.RaycastAll(pointerdata, hitlist);
		foreach (RaycastResult hit in hitlist)
		{
			//マスクであるならばやめてあげて
			if (hit.gameObject.name == "Background")
				return;
			if (ExecuteEvents.CanHandleEvent<IPointerClickHandler>(hit.gameObject))
			{
				if (!eventmaskobjs.Contains(hit.gameObject))
				{
					ExecuteEvents.Execute<IPointerClickHandler>(hit.gameObject, pointerdata, (x, y) => x.OnPointerClick((PointerEventData)y));
					return;
				}
			}
		}
	}

	Vector2 dragStartPos;

	public void OnBeginDrag(BaseEventData data)
	{
		isDragging = true;
		// Start point that OnEndDrag measures the swipe from.
		dragStartPos = Input.mousePosition;
		List<RaycastResult> hitlist = new List<RaycastResult>();
		PointerEventData pointerdata = new PointerEventData(EventSystem.current);
		pointerdata.position = Input.mousePosition;
		eventsystem.RaycastAll(pointerdata, hitlist);
		foreach (RaycastResult hit in hitlist)
		{
			//マスクであるならばやめてあげて
			if (hit.gameObject.name == "Background")
				return;
			if (ExecuteEvents.CanHandleEvent<IBeginDragHandler>(hit.gameObject))
			{
				if (!eventmaskobjs.Contains(hit.gameObject))
				{
					ExecuteEvents.Execute<IBeginDragHandler>(hit.gameObject, pointerdata, (x, y) => x.OnBeginDrag((PointerEventData)y));
					return;
				}
			}
		}
	}

	bool isDragging;

	public void OnDrag(BaseEventData data)
	{
		List<RaycastResult> hitlist = new List<RaycastResult>();
		PointerEventData pointerdata = new PointerEventData(EventSystem.current);
		pointerdata.position = Input.mousePosition;
		eventsystem.RaycastAll(pointerdata, hitlist);
		foreach (RaycastResult hit in hitlist)
		{
			//マスクであるならばやめてあげて
			if (hit.gameObject.name == "Background")
				return;
			if (ExecuteEvents.CanHandleEvent<IDragHandler>(hit.gameObject))
			{
				if (!eventmaskobjs.Contains(hit.gameObject))
				{
					Debug.Log("OnDrag: " + hit.gameObject.name);
					ExecuteEvents.Execute<IDragHandler>(hit.gameObject, pointerdata, (x, y) => x.OnDrag((PointerEventData)y));
					return;
				}
			}
		}
	}

	public void OnEndDrag(BaseEventData data)
	{
		// Uses break rather than return below, so the swipe check after the loop runs even when a
		// hit is forwarded or "Background" is found.
		isDragging = false;
		List<RaycastResult> hitlist = new List<RaycastResult>();
		PointerEventData pointerdata = new PointerEventData(EventSystem.current);
		pointerdata.position = Input.mousePosition;
		eventsystem.RaycastAll(pointerdata, hitlist);
		foreach (RaycastResult hit in hitlist)
		{
			if (hit.gameObject.name == "Background")
				break;

			if (ExecuteEvents.CanHandleEvent<IEndDragHandler>(hit.gameObject))
			{
				if (!eventmaskobjs.Contains(hit.gameObject))
				{
					ExecuteEvents.Execute<IEndDragHandler>(hit.gameObject, pointerdata, (x, y) => x.OnEndDrag((PointerEventData)y));
					break;
				}
			}
		}
		//スワイプ判定
		Vector3 deltaVector = Input.mousePosition - (Vector3)dragStartPos;
		// A swipe needs horizontal travel beyond a fifth of the screen width while rising less
		// than a tenth of its height; downward travel is not limited. On a 1080 by 1920 screen the
		// limits are 216 and 192, so a drag of x -300, y +50 opens the next page.
		Vector3 min = new Vector3(Screen.width / 5f, Screen.height / 10f, 0);
		SEController se = SEController.GetController();

		if (deltaVector.y < min.y)
		{
			if (deltaVector.x < -min.x)
			{
				//左スワイプ
				se.PlaySE(SEController.SEType.CommonButtonTab);
				ChangeTabRelative(1);
			}
			if (min.x < deltaVector.x)
			{
				//右スワイプ
				se.PlaySE(SEController.SEType.CommonButtonTab);
				ChangeTabRelative(-1);
			}
		}
	}

	/// <summary>
	/// Reads the canvas width after one frame and lays out the pages after another.
	/// </summary>
	public IEnumerator ISetTabPosition()
	{
		yield return null;
		canvaswidth = GameObject.Find("Canvas").GetComponent<RectTransform>().rect.width;
		yield return null;


		//Contents(1)に対してTabContentの子オブジェクト(複数)を配置
		for (int i = 0; i < tabs.Count; i++)
		{
			// Only page indices below tabs.Count are placed. Page i is stretched to its anchors
			// and moved to i times the canvas width, so with width 1080 page 2 sits at x 2160.
			foreach (Transform child in tabcontents)
			{
				if (i < child.childCount)
				{
					RectTransform contentRect = child.GetChild(i).GetComponent<RectTransform>();

					contentRect.offsetMin = Vector2.zero;
					contentRect.offsetMax = Vector2.zero;
					contentRect.anchoredPosition = new Vector2(canvaswidth * i, contentRect.anchoredPosition.y);

					//zをゼロクリア
					var contentLocalPos = contentRect.GetComponent<RectTransform>().localPosition;
					contentLocalPos.z = 0;
					contentRect.GetComponent<RectTransform>().localPosition = contentLocalPos;

					if (contentRect.GetComponent<CanvasGroup>() == null)
					{
						// The CanvasGroup lets OnClickTab turn input off for pages that are not
						// selected.
						contentRect.gameObject.AddComponent<CanvasGroup>();
					}
				}
			}
		}
		// With one page or none there is nowhere to step, so both arrows are hidden.
		if (tabcontents[0].childCount <= 1 && indicatorL != null && indicatorR != null)
		{
			indicatorL.gameObject.SetActive(false);
			indicatorR.gameObject.SetActive(false);
		}
		if (currentTabIndex < 0)
		{
			currentTabIndex = 0;
		}

		// Speed 0 gives every slide a zero duration, so the first page appears without sliding.
		OnClickTab(currentTabIndex, 0);
	}

	///<summary>
	///現在のページからdelta番目のページへスワイプ
	///</summary>
	///<param name="delta">移動させたいページまでのdelta番目</param>
	public void ChangeTabRelative(int delta)
	{
		ChangeTabRelative(delta, false);
	}
	///<summary>
	///現在のページからdelta番目のページへスワイプ
	///</summary>
	///<param name="delta">移動させたいページまでのdelta番目</param>
	///<param name="isloop">ループさせるか</param>
	public void ChangeTabRelative(int delta, bool isloop)
	{
		// Targets out of range clamp to the nearest end or, with isloop, wrap to the opposite end
		// however far past they are: with 4 pages, index 0 and delta -2 give 0 clamped or 3
		// looped.
		int targetIndex = currentTabIndex + delta;
		if (targetIndex < 0)
		{
			if (isloop)
			{
				targetIndex = tabcontents[0].childCount - 1;
			}
			else
			{
				targetIndex = 0;
			}
		}
		else if (tabcontents[0].childCount - 1 < targetIndex)
		{
			if (isloop)
			{
				targetIndex = 0;
			}
			else
			{
				targetIndex = tabcontents[0].childCount - 1;
			}
		}
		OnClickTab(targetIndex);
	}

	public void OnClickTab(int index)
	{
		// Tab clicks slide at 0.15 seconds per page of distance.
		OnClickTab(index, 0.15f);
	}

	public void OnClickTab(int index, float speed)
	{
		canvaswidth = GameObject.Find("Canvas").GetComponent<RectTransform>().rect.width;
		if (!isManualInitialize)
		{
			// Returns at once after the first setup unless the tab parent holds fewer children than
			// there are pages.
			InitializeTab();
		}
		//背景色の変更
		for (int i = 0; i < tabs.Count; i++)
		{
			// The selected button gets tabOn and the others tabOff, and a TabColorChangeInfo on a
			// button is told whether it is selected.
			if (tabs[i] != null)
			{
				RectTransform buttonrt = tabs[i].GetComponent<RectTransform>();
				Image buttonimage = tabs[i].GetComponent<Image>();
				if (index == i)
				{
					buttonimage.sprite = tabOn;
					buttonrt.sizeDelta = new Vector2(buttonrt.rect.width, 137);
				}
				else
				{
					buttonimage.sprite = tabOff;
					buttonrt.sizeDelta = new Vector2(buttonrt.rect.width, 105);
				}
				buttonimage.SetNativeSize();

				//ボタン内に色変化スクリプトがあった場合
				if (buttonimage != null && buttonimage.GetComponent<TabColorChangeInfo>() != null)
					buttonimage.GetComponent<TabColorChangeInfo>().UpdateColor(index == i);
			}
		}
		foreach (Transform content in tabcontents)
		{
			// The target page is turned on at once so it shows while sliding in; the others turn
			// off only when their own slide completes.
			content.GetChild(index).gameObject.SetActive(true);
			for (int i = 0; i < content.childCount; i++)
			{
				// The loop index is copied so each completion callback turns off its own page. A
				// slide still running from an earlier click is stopped first, so its late completion
				// cannot turn pages on or off.
				int pageIndex = i;
				DOTween.Kill(content.GetChild(i).GetComponent<RectTransform>());
				// Page i moves to (i - index) times the width over a duration taken from the old
				// currentTabIndex, which is overwritten only after this loop. From page 0 to page
				// 2 with width 1080, page 0 ends at -2160 and page 2 at 0 after 0.3 seconds;
				// picking the current page takes no time.
				content.GetChild(i).GetComponent<RectTransform>().
					//ページが遠い程早く目的ページに飛ぶように
					DOAnchorPosX(i * canvaswidth - index * canvaswidth, Mathf.Abs(index - currentTabIndex) * speed).
					SetEase(Ease.Linear).OnComplete(
						() => { content.GetChild(pageIndex).gameObject.SetActive(pageIndex == index); });
				CanvasGroup canvasGroup = content.GetChild(i).GetComponent<CanvasGroup>();

				if (canvasGroup != null)
				{
					// Only the selected page takes input and blocks raycasts, even while the
					// others are still sliding out.
					if (i == index)
					{
						canvasGroup.interactable = true;
						canvasGroup.blocksRaycasts = true;
					}
					else
					{
						canvasGroup.interactable = false;
						canvasGroup.blocksRaycasts = false;
					}
				}
			}
		}
		currentTabIndex = index;
		float fadeTime = 0.3f;
		//最初と最後の時にIndicatorが消えるように
		if (indicatorL != null && indicatorR != null)
		{
			// The left arrow fades out on the first page and the right arrow on the last, over 0.3
			// seconds.
			if (currentTabIndex == 0)
			{
				indicatorL.DOFade(0, fadeTime);
				indicatorR.DOFade(1, fadeTime);
			}
			else if (currentTabIndex == tabcontents[0].childCount - 1)
			{
				indicatorL.DOFade(1, fadeTime);
				indicatorR.DOFade(0, fadeTime);
			}
			else
			{
				indicatorL.DOFade(1, fadeTime);
				indicatorR.DOFade(1, fadeTime);
			}
		}
		// Both notifications fire on every selection, including the first one from ISetTabPosition
		// and a click on the tab already selected.
		if(onChange != null)
			onChange();
		if (OnTabChanged != null)
			OnTabChanged.Invoke();
	}
}
