/*
 * Stages the on-screen presentation of a puzzle round. It builds the character figures and their
 * avatar layers, and makes two figures hop and turn in patterns chosen by a type and a count. It
 * also shows the Ready, Start, End and Auto banners, plays skill cut-in animations and opens
 * speech balloons. Start caches scene objects by path, and the skill methods rely on those cached
 * references. ICharaDataInitilize is a coroutine that fills charadatas and the Characters
 * hierarchy, which getChara, Jump, Turn and GetCharacterData read. A skill runs from
 * ShowSkillAnimation to SkillEffectEnd, reached either when the animation reports its end or
 * through SkipAnimation, and the static isSkillStaging flag and the fademask, skillanim and
 * endAction fields carry state between those steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using DG.Tweening;

public class PuzzleGameStagingController : MonoBehaviour
{

    /// <summary>
    /// Describes one character figure. name is both the lookup key for GetCharacterData and the
    /// name given to its GameObject, and pos is the anchored position the figure eases to. The two
    /// Image references stay null until ICharaDataInitilize fills them from the instantiated
    /// prefab.
    /// </summary>
    public class CharacterData
    {
        public string name;
        public Vector2 pos;

        public Vector2 size;
        public Color color;

        public Image charaImage;
        public Image effectImage;

        public CharacterData(string name, Vector2 pos, Vector2 size, Color color)
        {
            this.name = name;
            this.pos = pos;
            this.size = size;
            this.color = color;

        }
    }

    private PuzzleGameController puzzlectrl;

    private Color normalBGColor = new Color(122f / 255, 209f / 255, 238f / 255);
    private Color skillBGColor = new Color(253f / 255, 210f / 255, 215f / 255);
    private Color examBGColor = new Color(197f / 255, 230f / 255, 158f / 255);


    /// <summary>
    /// Static, so it is shared by every instance of this controller. It is set when a skill
    /// animation is started and cleared in the OnComplete of SkillEffectEnd's fade, and
    /// SkipAnimation does nothing while it is false.
    /// </summary>
    public static bool isSkillStaging = false;
    public GameObject characterPrefab;
    public RectTransform bigMessage;

    private List<CharacterData> charadatas;


    UnityAction action;
    Image fademask;
    bool isAuto;
    void Start()
    {

        // Scene objects are located by hierarchy path, so renaming or moving any of them breaks
        // these lookups at start-up.
        puzzlectrl = GameObject.Find("PuzzleGameController").GetComponent<PuzzleGameController>();
        gameFooter = GameObject.Find("Canvas/Main/GameFooter").gameObject;

        skillWindow = GameObject.Find("SkillCanvas/SkillWindow").gameObject;
        skillWindow.SetActive(false);

        skillImageRect = skillWindow.transform.Find("SkillImage").GetComponent<RectTransform>();
        skillNameRect = skillWindow.transform.Find("SkillName").GetComponent<RectTransform>();
        skillName = skillWindow.transform.Find("SkillName/Text").GetComponent<Text>();

        skillAuraL = GameObject.Find("Canvas/Main/SkillAuraL").GetComponent<Image>();
        skillAuraR = GameObject.Find("Canvas/Main/SkillAuraR").GetComponent<Image>();

        // Each aura swings toward x = 0 and back every 0.5 s forever. The zero-duration fades
        // below keep them invisible until ShowSkillAnimation fades them in, so this motion runs
        // unseen between skills.
        skillAuraL.rectTransform.DOAnchorPosX(0f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        skillAuraR.rectTransform.DOAnchorPosX(0f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        skillAuraL.DOFade(0f, 0f);
        skillAuraR.DOFade(0f, 0f);
    }

    int page = 0;


    // Update is called once per frame
    void Update()
    {






    }


    IEnumerator showTextCoroutine;

    GameObject gameFooter;
    GameObject skillWindow;
    public Image skillAuraL;
    public Image skillAuraR;
    Text skillName;

    /// <summary>
    /// Templates for the skill cut-in animations; ShowSkillAnimation clones one of them per skill
    /// and plays, then destroys, only the clone.
    /// </summary>
    [SerializeField] Script_SpriteStudio6_Root card_rare;
    [SerializeField] Script_SpriteStudio6_Root card_sr;
    [SerializeField] Script_SpriteStudio6_Root card_ssr;
    [SerializeField] Script_SpriteStudio6_Root avatarskill_n;
    [SerializeField] Script_SpriteStudio6_Root avatarskill_r;
    [SerializeField] Script_SpriteStudio6_Root kurose_sr;
    [SerializeField] Script_SpriteStudio6_Root kurose_ssr;
    [SerializeField] Script_SpriteStudio6_Root shirotani_sr;
    [SerializeField] Script_SpriteStudio6_Root shirotani_ssr;
    [SerializeField] Script_SpriteStudio6_Root huha_sr;
    [SerializeField] Script_SpriteStudio6_Root huha_ssr;
    [SerializeField] Script_SpriteStudio6_Root natsuya_sr;
    [SerializeField] Script_SpriteStudio6_Root natsuya_ssr;

    public Material materialCard;

    public Material skill_Laugh;
    public Material skill_Worried;

    /// <summary>
    /// Both face lists are indexed by avatar_attribute_id in ShowSkillAnimation, so they need an
    /// entry for every attribute id that reaches the normal or rare branch.
    /// </summary>
    public List<Texture2D> LaughtFaceImages;
    public List<Texture2D> WorriedFaceImages;


    public AudioClip voice_loadEnd;
    public List<AudioClip> voice_ReachRemainTap10;
    public List<AudioClip> voice_ReachRemainTap5;
    public List<AudioClip> voice_Delete_Bomb;
    public List<AudioClip> voice_Delete_L;
    public List<AudioClip> voice_Delete_M;
    public List<AudioClip> voice_Delete_S;
    /// <summary>
    /// These voice lists are indexed by (avatar_rank_id - 1) / 2 for avatars that are neither
    /// normal nor rare and have no cut-in texture.
    /// </summary>
    [Header("Aスキル発動 N,R,SR,SSR")]
    public List<AudioClip> voice_Skill_Kurose;
    public List<AudioClip> voice_Skill_Shirotani;
    public List<AudioClip> voice_Skill_Huha;
    public List<AudioClip> voice_Skill_Natsuya;


    public Sprite[] image_fukidashi;


    // スキル演出関連-----------------------
    RectTransform skillImageRect;
    RectTransform skillNameRect;
    public Script_SpriteStudio6_Root skillanim;
    bool showingMessage = false;
    Tween tween;
    Tween tween_Auto;
    [SerializeField] AnimationCurve curve;

    /// <summary>
    /// Callback handed to ShowSkillAnimation and invoked once SkillEffectEnd has torn the skill
    /// down; starting another skill before the first ends overwrites it.
    /// </summary>
    UnityAction endAction;
    Tween tween_SerifText;
    Tween tween_SerifClose;
    /// <summary>
    /// Creates one figure per entry under the Characters child, then builds the avatar images and
    /// distributes them between the first two figures. The figures exist after the first loop,
    /// while the avatar layers arrive only after the yielded creation finishes, so callers should
    /// run this with StartCoroutine and wait on it.
    /// </summary>
    public IEnumerator ICharaDataInitilize(List<CharacterData> charadatas)
    {
        this.charadatas = charadatas;

        Transform characters = this.transform.Find("Characters");

        int i = 0;
        foreach (CharacterData data in this.charadatas)
        {
            // インスタンス
            GameObject charaObject = Instantiate(characterPrefab);
            charaObject.transform.SetParent(characters);
            characterPrefab.GetComponent<Image>().enabled = false;
            charaObject.transform.localScale = new Vector3(1f, 1f, 1f);
            RectTransform rectransform = charaObject.transform.GetComponent<RectTransform>();
            // Bottom-centre pivot, so pos places the bottom centre of the figure.
            rectransform.pivot = new Vector2(0.5f, 0f);


            data.charaImage = charaObject.transform.GetComponent<Image>();
            data.effectImage = charaObject.transform.Find("Effect").GetComponent<Image>();

            // パラメータ設定
            charaObject.name = data.name;
            // Places the figure one container width off screen on the side of its target x, then
            // eases it in over 1 s. For example, with a container 1080 wide, pos (-300, 50) starts
            // at (-1080, 50), while pos.x 0 counts as the right side and starts at (1080, y).
            rectransform.DOAnchorPos(new Vector2(this.GetComponent<RectTransform>().rect.width * (data.pos.x < 0 ? -1 : 1), data.pos.y), 0f);
            rectransform.DOAnchorPos(data.pos, 1f).SetEase(Ease.OutExpo);

            data.effectImage.enabled = false;
            FuwaFuwa(i++);
        }

        // The deck comes from the start response, and the avatar, avatar list and layer data come
        // from the prepare response.
        var prepareResult = GameObject.Find("PuzzleDataController").GetComponent<PuzzleDataController>().result_PuzzlePrepare;
        var startResult = GameObject.Find("PuzzleDataController").GetComponent<PuzzleDataController>().result_PuzzleStart;
        GameObject tmpobj = new GameObject("TmpObject");
        // Waits until the avatar images exist as children of a temporary object, so they can be
        // moved into the figures afterwards.
        yield return StartCoroutine(AvatarImageCreator.GetManager().CreateAvatarsImage(tmpobj.transform, startResult.response.user_deck, prepareResult.response.user_avatar, prepareResult.response.avatar, prepareResult.response.avatar_layer));
        // Iterates backwards because each reparented child leaves tmpobj and shifts the indices of
        // those after it. Moving the last one first and making each the first sibling also keeps
        // moved children in their original relative order when they share a parent.
        for (int j = tmpobj.transform.childCount - 1; j >= 0; j--)
        {

            Transform parent = tmpobj.transform.GetChild(j);
            // Elements whose avatar category id is 1 go under the first figure, and all others go
            // under the second.
            parent.SetParent(characters.GetChild(parent.GetComponent<AvatarImageCreator.AvatarElement>().avatar.avatar_category_id == 1 ? 0 : 1));
            // Earlier siblings draw first in the UI, so the avatar layer sits behind the figure's
            // existing children.
            parent.SetAsFirstSibling();
            parent.localScale = new Vector3(1f, 1f, 1f);
            RectTransform t = parent.GetComponent<RectTransform>();
            // Stretched anchors with zero offsets make the layer fill its figure exactly.
            t.anchorMin = Vector2.zero;
            t.anchorMax = new Vector2(1f, 1f);
            t.offsetMin = Vector2.zero;
            t.offsetMax = Vector2.zero;

            if (parent.GetComponent<AvatarImageCreator.AvatarElement>() != null)
            {
                AvatarImageCreator.AvatarElement e = parent.GetComponent<AvatarImageCreator.AvatarElement>();

                // Layers with this id are lifted out of the figure to this controller's own
                // transform (element, then figure, then Characters, then controller). There they
                // are put behind everything and centred horizontally.
                if (e.layer.id == 17)
                {
                    e.transform.SetParent(e.transform.parent.parent.parent);
                    e.transform.localScale = new Vector3(1f, 1f, 1f);
                    e.transform.SetAsFirstSibling();
                    e.GetComponent<RectTransform>().DOAnchorPosX(0f, 0f);
                }

            }
        }
        // Every child was reparented above, so only the empty helper object is destroyed here.
        Destroy(tmpobj);
    }

    /// <summary>
    /// Resting world positions of figures 0 and 1, recorded by Jump. Vector3.zero means not yet
    /// recorded, and the array has room for those two indices alone.
    /// </summary>
    public Vector3[] originPos = new Vector3[2];
    /// <summary>
    /// Indexes the direct children of Characters in sibling order; DanceChara uses indices 0 and 1.
    /// </summary>
    private GameObject getChara(int i)
    {
        return this.transform.Find("Characters").GetChild(i).gameObject;

    }

    public void FuwaFuwa(int charaIndex)
    {
    }
    /// <summary>
    /// Hops a figure 0.1 world units up and back down in 0.4 s, repeating by recursion until
    /// jumpCount is used up, then runs action. The count is checked only after a hop, so 0 or a
    /// negative count still gives one hop, and jumpCount 2 gives two hops and calls action about
    /// 0.8 s later.
    /// </summary>
    public void Jump(int charaIndex, int jumpCount, UnityAction action)
    {
        GameObject chara = getChara(charaIndex);
        Vector3 pos = originPos[charaIndex];
        // The first jump records the figure's resting position, and later jumps reuse it, so a
        // jump started mid-air does not raise the base.
        if (pos == Vector3.zero)
        {
            pos = chara.transform.position;
        }
        originPos[charaIndex] = pos;
        // Finishes any tween still running on this transform, snapping it to that tween's end,
        // before the new hop starts.
        chara.transform.DOComplete();
        chara.transform.DOMove(new Vector3(pos.x, pos.y + 0.1f, pos.z), 0.2f).SetEase(Ease.OutCirc).OnComplete(
            () =>
            {
                chara.transform.DOMove(pos, 0.2f).SetEase(Ease.InCirc).OnComplete(
                    () =>
                    {
                        if (--jumpCount <= 0)
                        {
                            if (action != null)
                            {
                                action();
                            }
                            FuwaFuwa(charaIndex);
                            return;
                        }
                        Jump(charaIndex, jumpCount, action);

                    }
                );
            }
        );
    }
    /// <summary>
    /// Spins a figure half a turn about Y and back, 0.5 s each way, repeating by recursion. As with
    /// Jump, the count is checked after each turn, so each turn takes 1 s and a count of 0 still
    /// turns once.
    /// </summary>
    public void Turn(int charaIndex, int rotationCount, UnityAction action)
    {
        GameObject chara = getChara(charaIndex);
        chara.transform.DOComplete();
        chara.transform.DORotate(new Vector3(0, 180f, 0), 0.5f).OnComplete(
            () =>
            {
                chara.transform.DORotate(new Vector3(0, 0, 0), 0.5f).OnComplete(
                    () =>
                    {

                        if (--rotationCount <= 0)
                        {

                            if (action != null)
                            {
                                action();
                            }
                            FuwaFuwa(charaIndex);
                            return;
                        }
                        Turn(charaIndex, rotationCount, action);

                    }
                    );
            }
            );
    }

    /// <summary>
    /// Type 0 with deletedCount up to 3 makes both figures hop; with more than 3, one figure turns
    /// while the other hops. Type 1 makes one figure hop twice and then turn, while the other hops
    /// once, and any other type does nothing. A coin flip picks the leading figure, and the other
    /// starts 0.2 s later; for example, type 0 with deletedCount 5 and a roll of 0.7 turns figure 0
    /// at once and hops figure 1 after 0.2 s.
    /// </summary>
    public void DanceChara(int type, int deletedCount)
    {


        switch (type)
        {
            // 小
            case 0:
                if (deletedCount <= 3)
                {
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        Jump(1, 1, null);
                        DOVirtual.DelayedCall(0.2f, () =>
                          {
                              Jump(0, 1, null);
                          }
                        );
                    }
                    else
                    {
                        Jump(0, 1, null);
                        DOVirtual.DelayedCall(0.2f, () =>
                          {
                              Jump(1, 1, null);
                          }
                      );
                    }
                }
                else
                {
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        Turn(1, 1, null);
                        DOVirtual.DelayedCall(0.2f, () =>
                          {
                              Jump(0, 1, null);
                          }
                        );
                    }
                    else
                    {
                        Turn(0, 1, null);
                        DOVirtual.DelayedCall(0.2f, () =>
                          {
                              Jump(1, 1, null);
                          }
                      );
                    }
                }
                break;
            case 1:

                if (UnityEngine.Random.value < 0.5f)
                {

                    Jump(1, 2, () =>
                    {
                        Turn(1, 1, null);
                    }
                        );
                    DOVirtual.DelayedCall(0.2f, () =>
                       {
                           Jump(0, 1, null);
                       }
                    );
                }
                else
                {
                    Jump(0, 2, () =>
                    {
                        Turn(0, 1, null);
                    }
                      );
                    DOVirtual.DelayedCall(0.2f, () =>
                       {
                           Jump(1, 1, null);
                       }
                     );
                }
                break;
            default:

                break;

        }

    }

    /// <summary>
    /// Returns the first entry whose name matches exactly, or null. charadatas is set by
    /// ICharaDataInitilize alone, so that coroutine must have started first.
    /// </summary>
    public CharacterData GetCharacterData(string name)
    {
        foreach (CharacterData data in this.charadatas)
        {
            if (data.name.Equals(name))
            {
                return data;
            }
        }
        return null;
    }


    /// <summary>
    /// Shows one of the big banners and runs action once it has faded. While a banner is showing,
    /// every text except Auto is ignored and its action is dropped; Auto clears the flag right
    /// away, so it neither blocks later banners nor is blocked.
    /// </summary>
    public void ShowBigMessage(string text, UnityAction action)
    {
        if (showingMessage)
        {
            if (text != "Auto")
            {
                return;
            }
        }
        var img = bigMessage.GetComponent<Image>();
        // A later banner ends the Auto banner's pulse, or the step still waiting to start it.
        tween_Auto.Kill();

        showingMessage = true;
        switch (text)
        {
            case "Ready":
                img.sprite = Resources.Load<Sprite>("PuzzleGameScene/Sprite/TextReady");
                break;
            case "Start":
                img.sprite = Resources.Load<Sprite>("PuzzleGameScene/Sprite/TextGo");
                bigMessage.GetComponent<RectTransform>().localScale = new Vector2(1.5f, 1.5f);
                break;
            case "End":
                img.sprite = Resources.Load<Sprite>("PuzzleGameScene/Sprite/TextFinish");
                bigMessage.GetComponent<RectTransform>().localScale = new Vector2(1.5f, 1.5f);
                break;
            case "Auto":
                img.sprite = Resources.Load<Sprite>("PuzzleGameScene/Sprite/AUTO");
                showingMessage = false;
                break;
            // An unknown text keeps the previous sprite and still plays the bounce sequence at the
            // end of the method.
            default:
                Debug.Log("Message Image is not set: " + text);
                break;
        }
        // Ready drops from y 125 to 0 over 0.3 s while fading in, holds 0.5 s, then fades out over
        // 2 s, so action runs about 2.8 s after the call.
        if (text == "Ready")
        {
            bigMessage.GetComponent<Image>().DOFade(0f, 0f);
            bigMessage.GetComponent<Image>().DOFade(1f, 0.3f);
            bigMessage.GetComponent<RectTransform>().localScale = new Vector2(1f, 1f);
            bigMessage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 125f);
            tween = bigMessage.GetComponent<RectTransform>().DOAnchorPosY(0f, 0.3f).OnComplete(() =>
            {
                // The true argument makes the hold ignore Time.timeScale.
                DOVirtual.DelayedCall(0.5f, () =>
                {
                    bigMessage.GetComponent<Image>().DOFade(0f, 2f).SetEase(Ease.OutCubic).OnComplete(() =>
                    {
                        showingMessage = false;
                        if (action != null)
                        {
                            action();
                        }

                    });
                }, true);
            });
            return;
        }
        else if (text == "Auto")
        {
            // Auto uses the same drop-in but reaches only half opacity, and its action parameter
            // is not called on this path.
            bigMessage.GetComponent<Image>().DOFade(0f, 0f);
            bigMessage.GetComponent<Image>().DOFade(0.5f, 0.3f);
            bigMessage.GetComponent<RectTransform>().localScale = new Vector2(1, 1f);
            bigMessage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 125f);
            // tween_Auto is reassigned at each step of the Auto sequence (drop-in, delay, pulse),
            // so the Kill above stops whichever step is active.
            tween_Auto = tween = bigMessage.GetComponent<RectTransform>().DOAnchorPosY(0f, 0.3f).OnComplete(() =>
            {
                tween_Auto = DOVirtual.DelayedCall(0.5f, () =>
                {
                    // The Auto banner pulses until a later banner kills it. An infinite yoyo loop
                    // never completes, so this OnComplete does not fire, and showingMessage was
                    // already reset when the case was chosen.
                    tween_Auto = bigMessage.GetComponent<Image>().DOFade(1f, 2f).SetLoops(-1, LoopType.Yoyo).OnComplete(() =>
                    {
                        showingMessage = false;
                    });
                }, true);
            });
            return;
        }

        // Start, End and unknown texts pop from scale 1.5 to 1 with a bounce in 0.5 s at the
        // centre, hold 0.5 s and fade out in 0.5 s, so action runs about 1.5 s after the call.
        bigMessage.GetComponent<Image>().DOFade(0f, 0f);
        bigMessage.GetComponent<Image>().DOFade(1f, 0.3f);
        bigMessage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0f);
        bigMessage.GetComponent<RectTransform>().localScale = new Vector2(1.5f, 1.5f);
        tween = bigMessage.transform.DOScale(new Vector2(1f, 1f), 0.5f).SetEase(Ease.OutBounce).OnComplete(() =>
        {
            DOVirtual.DelayedCall(0.5f, () =>
            {
                bigMessage.GetComponent<Image>().DOFade(0f, 0.5f).OnComplete(() =>
                  {
                      showingMessage = false;
                      if (action != null)
                      {
                          action();
                      }
                  });
            }, true);
        });


    }


    /// <summary>
    /// Finds one of two figures by child name under Characters and, for jump, hops it once in
    /// place, 40 units high, over 1 s.
    /// </summary>
    public void DoAction(ActionType actiontype, bool isKurose)
    {
        Image img = transform.Find("Characters/" + (isKurose ? "kurose" : "shirotani")).GetComponent<Image>();
        if (actiontype == ActionType.jump)
        {
            img.rectTransform.DOJumpAnchorPos(img.rectTransform.anchoredPosition, 40f, 1, (1f));
        }


    }

    public void UpdateSkill()
    {
    }

    public enum ActionType
    {
        jump

    }
    /// <summary>
    /// With isActive true, opens the skill window, slides the image and name in, fades the auras
    /// in, clones a cut-in animation chosen from the effect and darkens a fade mask, storing
    /// endAction for SkillEffectEnd. With isActive false, it only fades the auras out over 2 s and
    /// leaves any running animation alone.
    /// </summary>
    public void ShowSkillAnimation(bool isActive, PuzzleDataController.AvatarEffect effect, UnityAction endAction)
    {



        if (isActive)
        {
            skillWindow.SetActive(true);

            skillName.text = effect.GetActiveSkill().name;

            this.endAction = endAction;

            // The image starts one width off to the left and the name one width off to the right,
            // so both slide in to x 0 over 1 s.
            skillImageRect.anchoredPosition = new Vector2(-skillImageRect.rect.width, skillImageRect.anchoredPosition.y);
            skillNameRect.anchoredPosition = new Vector2(skillNameRect.rect.width, skillNameRect.anchoredPosition.y);
            float time = 1.0f;
            skillNameRect.DOAnchorPosX(0f, time);
            skillImageRect.DOAnchorPosX(0f, time);
            // The plain skill image is shown only when the effect has no cut-in texture; otherwise
            // the card animation carries the picture.
            skillImageRect.gameObject.SetActive(effect.cutinTexture == null);
            skillAuraL.DOFade(1f, 2f);
            skillAuraR.DOFade(1f, 2f);

            skillAuraL.rectTransform.anchoredPosition = new Vector2(-skillAuraL.rectTransform.rect.width, 0);
            skillAuraR.rectTransform.anchoredPosition = new Vector2(skillAuraR.rectTransform.rect.width, 0);

            GameObject original_animation;

            VoiceController voiceController = VoiceController.GetController();
            // With a cut-in texture, the card animation is picked by rarity, falling back to the
            // rare card for anything not SSR or SR, and the texture is placed on materialCard.
            if (effect.cutinTexture != null)
            {
                if (AvatarAPI.IsRareSSR(effect.avatar_rank_id))
                {
                    original_animation = card_ssr.gameObject;


                }
                else if (AvatarAPI.IsRareSR(effect.avatar_rank_id))
                {
                    original_animation = card_sr.gameObject;
                }
                else
                {
                    original_animation = card_rare.gameObject;
                }
                materialCard.mainTexture = effect.cutinTexture;

            }
            else
            {
                if (AvatarAPI.IsRareNormal(effect.avatar_rank_id))
                {
                    original_animation = avatarskill_n.gameObject;
                    // Normal and rare avatars use generic animations whose face textures are
                    // picked by avatar_attribute_id, which must be a valid index into both face
                    // lists.
                    skill_Laugh.mainTexture = LaughtFaceImages[effect.avatar_attribute_id];
                    skill_Worried.mainTexture = WorriedFaceImages[effect.avatar_attribute_id];
                }
                else if (AvatarAPI.IsRareRare(effect.avatar_rank_id))
                {
                    original_animation = avatarskill_r.gameObject;
                    skill_Laugh.mainTexture = LaughtFaceImages[effect.avatar_attribute_id];
                    skill_Worried.mainTexture = WorriedFaceImages[effect.avatar_attribute_id];
                }
                else
                {
                    // Integer division maps two consecutive rank ids onto one voice slot: rank ids
                    // 3 and 4 give index 1, and 5 and 6 give index 2. The voice plays on this
                    // branch alone.
                    int voicenum = (effect.avatar_rank_id - 1) / 2;
                    switch (effect.avatar_attribute_id)
                    {

                        case 1:
                            // 黒瀬
                            voiceController.PlayVoice(voice_Skill_Kurose[voicenum]);
                            if (AvatarAPI.IsRareSSR(effect.avatar_rank_id))
                            {
                                original_animation = kurose_ssr.gameObject;
                            }
                            else
                            {
                                original_animation = kurose_sr.gameObject;
                            }

                            break;
                        case 2:
                            // 白谷
                            voiceController.PlayVoice(voice_Skill_Shirotani[voicenum]);
                            if (AvatarAPI.IsRareSSR(effect.avatar_rank_id))
                            {
                                original_animation = shirotani_ssr.gameObject;
                            }
                            else
                            {
                                original_animation = shirotani_sr.gameObject;
                            }
                            break;
                        case 3:
                            voiceController.PlayVoice(voice_Skill_Huha[voicenum]);
                            if (AvatarAPI.IsRareSSR(effect.avatar_rank_id))
                            {
                                original_animation = huha_ssr.gameObject;
                            }
                            else
                            {
                                original_animation = huha_sr.gameObject;
                            }
                            break;
                        // Any attribute id other than 1, 2 or 3 lands here.
                        default:
                            //ナツヤ
                            voiceController.PlayVoice(voice_Skill_Natsuya[voicenum]);
                            if (AvatarAPI.IsRareSSR(effect.avatar_rank_id))
                            {
                                original_animation = natsuya_ssr.gameObject;
                            }
                            else
                            {
                                original_animation = natsuya_sr.gameObject;
                            }
                            break;

                    }
                    
                }

                
            }
            // The chosen template is cloned, and only the clone is parented to SkillCanvas, played
            // and later destroyed.
            skillanim = Instantiate(original_animation).GetComponent<Script_SpriteStudio6_Root>();
            skillanim.gameObject.transform.SetParent(GameObject.Find("SkillCanvas").transform);
            skillanim.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            skillanim.gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);

            // Sets the layer on the clone's root object alone; its children keep their own layers.
            skillanim.gameObject.layer = LayerMask.NameToLayer("OverrayCameraLayer");
            // When playback ends, CallbackPlayEnd starts the 1 s exit.
            skillanim.FunctionPlayEnd = CallbackPlayEnd;
            skillanim.AnimationPlayInitial();

            skillanim.gameObject.SetActive(true);

            isSkillStaging = true;

            // A new black mask is created under bigMessage for each skill and fades to half
            // opacity over 1 s; SkillEffectEnd fades it out and destroys it.
            fademask = new GameObject("FadeMask").AddComponent<Image>();
            fademask.transform.SetParent(bigMessage);
            fademask.color = new Color(0, 0, 0, 0f);
            fademask.DOFade(0.5f, 1f).SetEase(Ease.Linear);
        }
        else
        {
            skillAuraL.DOFade(0f, 2f);
            skillAuraR.DOFade(0f, 2f);



        }
        UpdateSkill();

    }

    bool CallbackPlayEnd(Script_SpriteStudio6_Root InstanceRoot, GameObject ObjectControl)
    {
        // Natural end of the animation, so the panels slide out over a full second.
        SkillEffectEnd(1.0f);
        return false;
    }

    public void SkipAnimation()
    {

        // Only acts while a skill is staging, so calling it between skills has no effect;
        // otherwise it ends with a zero-length slide and fade.
        if (!isSkillStaging)
        {
            return;
        }
        Debug.Log("SkipAnimation");
        SkillEffectEnd(0.0f);
    }


    // スキルエフェクト演出終了処理
    void SkillEffectEnd(float slideouttime)
    {
        // Slides the image and name out to twice their width, left and right, and fades the mask
        // over slideouttime. Teardown and endAction wait for the fade's OnComplete, so even a 0 s
        // skip finishes on a later tween update rather than inside this call.
        Debug.Log("EndAnimation");

        skillImageRect.DOAnchorPosX(-skillImageRect.rect.width * 2f, slideouttime);
        skillNameRect.DOAnchorPosX(skillNameRect.rect.width * 2f, slideouttime);
        // Stops the mask from catching pointer events while it fades out.
        fademask.raycastTarget = false;



        fademask.DOFade(0f, slideouttime).SetEase(Ease.Linear).OnComplete(
            () =>
            {
                // The flag is cleared and this skill torn down before endAction runs, so the
                // callback may start another skill without being taken for a skip or torn down.
                isSkillStaging = false;
                skillWindow.SetActive(false);
                if (skillanim != null)
                {
                    skillanim.AnimationStop(-1);
                    Destroy(skillanim.gameObject);
                }
                Destroy(fademask.gameObject);

                if (endAction != null)
                {

                    endAction();

                }

            }
        );

    }
    /// <summary>
    /// scalingTime is the open and close time of a balloon, and dTextSpeed scales the per-character
    /// typing and close delay.
    /// </summary>
    float scalingTime = 0.1f;
    float dTextSpeed = 0.005f;

    /// <summary>
    /// Opens the left or right speech balloon, types serif into it and schedules it to close. Open
    /// or close tweens still playing from the previous line are completed first, so they jump to
    /// their end instead of fighting the new ones.
    /// </summary>
    public void ShowSerif(bool isRight, string serif, float length)
    {

        if (tween_SerifText != null)
        {
            if (tween_SerifText.IsPlaying())
            {
                tween_SerifText.Complete();
            }

        }
        if (tween_SerifClose != null)
        {
            if (tween_SerifClose.IsPlaying())
            {
                tween_SerifClose.Complete();
            }
        }


        RectTransform serifparent = transform.Find(isRight ? "R" : "L").GetComponent<RectTransform>();
        Text serifText = serifparent.Find("Text").GetComponent<Text>();
        // Scale X starts at 0 and opens to 1 on the right and -1 on the left, which mirrors the
        // left balloon.
        serifparent.localScale = new Vector3(0, 1f, 1f);
        serifText.text = "";
        tween_SerifText = serifparent.DOScaleX((isRight ? 1 : -1), scalingTime).OnComplete(() =>
        {
            // Typing takes serif.Length times 0.025 s, for example 1 s for 40 characters. OnUpdate
            // pads the partial text with newlines until it has as many lines as the full serif, so
            // the text block keeps its full height while typing.
            serifText.DOText(serif, serif.Length * dTextSpeed * 5).SetEase(Ease.Linear).OnUpdate(() =>
            {
                for (int i = serifText.text.Split('\n').Length; i < serif.Split('\n').Length; i++)
                {
                    serifText.text += "\n";
                }

            });

        });

        // The close is scheduled now with a delay of 3 + length - serif.Length * 0.005 - 0.1 s
        // from this call; with 40 characters and length 2, that is 3 + 2 - 0.2 - 0.1 = 4.7 s,
        // after which the balloon shrinks in 0.1 s.
        tween_SerifClose = serifparent.DOScaleX(0, scalingTime).SetDelay(3f + length - serif.Length * dTextSpeed - scalingTime);

    }

    public Dictionary<string, AudioClip> characterSerifVoices;

    [Header("index0=tap5, index1=tap10...")]
    public List<List<AudioClip>>
        characterTapDecreaseVoices;

    /// <summary>
    /// Returns a random clip from the list at tapindex, or null when there is no outer list or
    /// tapindex is past its end. Random.Range with ints excludes its maximum, so any clip in the
    /// inner list can be picked.
    /// </summary>
    public AudioClip GetTapDecreaseVoice(int tapindex)
    {

        if (characterTapDecreaseVoices == null || tapindex >= characterTapDecreaseVoices.Count)
        {
            return null;
        }

        int randomMax = characterTapDecreaseVoices[tapindex].Count;

        return characterTapDecreaseVoices[tapindex][UnityEngine.Random.Range(0, randomMax)];


    }
}
