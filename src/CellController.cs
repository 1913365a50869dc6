/*
 * Drives one puzzle cell: PuzzleGameController places it through Initialize, and the cell forwards
 * its button click and pointer enter/exit back to that controller, while ChangeCellAttribute,
 * OnConnect, AddPositionDelta and the fall hooks are there for outside callers. Type, side damage
 * and sprites all come from gamectrl.cellData indexed by attribute_id, so Initialize must run
 * before any other member touches gamectrl. Each FixedUpdate runs a spring-based squash, idle
 * dance and pulse animation through the RectTransform's scale, rotation and pivot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class CellController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    private PuzzleGameController gamectrl;

    public RectTransform rectTransform;
    public int row;
    public int col;
    public CellType type;
    public int attribute_id;
    public int hp = 1;
    public Text hptext;

    public bool sidedamage { get; set; }

    public DG.Tweening.Tween facetween;

	// デバッグ用
	private Text debugText;

    int _spriteType;
    int _connection;

    string previousName;

	private bool isSkillTargetEffectCreated = false;

    // Use this for initialization
    void Start () {

    }

    // Update is called once per frame
    void Update() {
    }

    void FixedUpdate() {
        updateAnimation();
    }

    float boyonAspect = 1;
    float boyonBody = 1;
    const float BoyonAspectDamper = 0.8f;
    const float BoyonAspectSpring = 0.5f;
    const float BoyonBodyDamper = 0.97f;
    const float BoyonBodySpring = 0.1f;
    float boyonAspectVelocity;
    float boyonBodyVelocity;
    bool isFalling;

    float dancingParam;
    bool isDancing;
    int prevPurunTick;

    public Vector3 Pos {
        get {
            return gameObject.transform.position;
        }
    }

    /// <summary>
    /// Looks up the starting HP for this attribute in PuzzleDataController's table, then runs the
    /// full overload with it.
    /// </summary>
    public void Initialize(PuzzleGameController gamectrl, int row, int col, int attribute_id) {

        hp = PuzzleDataController.GetCellHP()[attribute_id];

        Initialize(gamectrl, row, col, attribute_id, hp);
    }

    public void Initialize(PuzzleGameController gamectrl, int row, int col, int attribute_id, int hp)
    {

        rectTransform = GetComponent<RectTransform>();

        this.gamectrl = gamectrl;
        this.row = row;
        this.col = col;
        this.attribute_id = attribute_id;
        // Throws if the prefab has no HP/Text child, so every cell prefab must carry that path.
        hptext = this.transform.Find("HP/Text").GetComponent<Text>();


        // ---------- デバッグ表示 ------------
        if(Application.platform == RuntimePlatform.WindowsEditor)
        {
            debugText = Instantiate(gamectrl.prefabDebugText).GetComponent<Text>();

            debugText.transform.SetParent(transform);

            debugText.rectTransform.anchoredPosition = Vector2.zero;
            debugText.rectTransform.localScale = new Vector3(1, 1, 1);
        }
        // -----------------------------------


        if (1 < hp) {
            // The HP badge is shown only for cells that take more than one hit.
            this.transform.Find("HP").gameObject.SetActive(true);
        }

        type = gamectrl.cellData[attribute_id].celltype;
        sidedamage = gamectrl.cellData[attribute_id].sidedamage;

        SetImage(0);

        rectTransform.position =
            gamectrl.GetCellPosition(row, col);

        // Initialize should run once per cell: each call adds one more click listener.
        GetComponent<Button>().onClick.AddListener(() => OnClickCell());

        UpdateCell();
    }

    public void UpdateCell() {

        // 計算結果の反映
        previousName = gameObject.name;
        // The object name mirrors the coordinates, e.g. row 3, col 5 gives "3, 5"; UpdateCell has
        // to be called after row or col change for the name to follow.
        gameObject.name = row + ", " + col;

        // Only box cells show their HP number.
        if (type == CellType.box) {
            hptext.text = hp+"";
        }


        // ------------ デバッグ表示部分 --------------------
        if (debugText != null && previousName != gameObject.name) {
            debugText.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            debugText.transform.DOScale(new Vector3(1, 1, 1), 2);
            debugText.text = "";
        }

        // ---------------------------------------------------
    }

    // セルの属性を変更する
    public void ChangeCellAttribute(int new_attribute_id)
    {
        this.attribute_id = new_attribute_id;
        type = gamectrl.cellData[attribute_id].celltype;
        sidedamage = gamectrl.cellData[attribute_id].sidedamage;

        // Character cells carry exactly one HP, so switching to one drops any extra HP left from a
        // box.
        if (type == CellType.character) hp = 1;

        this.transform.Find("HP").gameObject.SetActive(1 < hp);

        SetImage(0);

        // -1 differs from the 0, 1 and 2 that OnConnect handles, so the next OnConnect call counts
        // as a change and gives the cell its small bump.
        _connection = -1;
    }

    public void OnClickCell()
    {
        gamectrl.OnClickCell(this);
    }

    // ドラッグ時のポインターが収束するとき呼ばれる
    public void OnPointerEnter(PointerEventData eventData) {
        gamectrl.OnPointerEnterCell(this);
    }

    // ドラッグ時のポインターが発散するとき呼ばれる
    public void OnPointerExit(PointerEventData eventData) {
        gamectrl.OnPointerExitCell(this);
    }

    // row をマイナスにすることで消される
    public void DestoryCell()
    {
        // canvas直下
        var overlay = GameObject.Find("Canvas/Main/StagingOverlay");

        // Moving it under the overlay takes it out of the grid's hierarchy before Unity destroys
        // it at the end of the frame.
        this.transform.SetParent(overlay.transform);

        GetComponent<Button>().enabled = false;

        GetComponent<Image>().DOFade(0, 0);

        Destroy(gameObject);

        // Destroy is deferred, so the component stays readable for the rest of this frame and
        // shows row -100 to anything still holding it.
        row = -100;
    }

    // 他のセルの飛行中の範囲外だった場合使う
    public void DestoryCellImmediately()
    {
        row = -100;
        Destroy(gameObject);
    }

    /// <summary>
    /// Leaves the current sprite unchanged when the attribute has no sprite list or fewer than i+1
    /// sprites; OnConnect uses index 3, everything else index 0.
    /// </summary>
    public void SetImage(int i) {
        if (gamectrl.cellData[attribute_id].sprites != null &&
            i < gamectrl.cellData[attribute_id].sprites.Count)
        {
            GetComponent<Image>().sprite = gamectrl.cellData[attribute_id].sprites[i];
        }
    }




    /// <summary>
    /// boyonAspect is a damped spring around 1: each step adds half its distance from 1 to the
    /// velocity, scales velocity by 0.8, then moves. After a fall, aspect starts at 0.8, velocity
    /// becomes 0.1 then 0.08, and aspect 0.88. Width is multiplied and height divided by aspect, so
    /// the cell squashes while keeping roughly the same area.
    /// </summary>
    public void updateAnimation()
    {
        float posx = 0;
        float posy = 0;
        if (isFalling)
        {
            // While falling the cell is held at aspect 0.8, narrow and tall; the spring releases
            // it once OnFallEnd clears isFalling.
            boyonAspect = BoyonAspectDamper;
            boyonAspectVelocity = 0;
        }
        boyonAspectVelocity += (1.0f - boyonAspect) * BoyonAspectSpring;
        boyonAspectVelocity *= BoyonAspectDamper;
        boyonAspect += boyonAspectVelocity;
        posy += (boyonAspect - 1) * 0.5f;

        boyonBodyVelocity += (1.0f - boyonBody) * BoyonBodySpring;
        boyonBodyVelocity *= BoyonBodyDamper;
        boyonBody += boyonBodyVelocity;

        if (_connection == 2)
        {
            // Integer division changes the tick every two whole seconds, e.g. 4.9 s and 5.2 s both
            // give 2, so a cell with connection 2 gets a 0.3 pulse once per two seconds.
            int currentPurunTick = Mathf.FloorToInt(Time.time) / 2;
            if (currentPurunTick != prevPurunTick)
            {
                prevPurunTick = currentPurunTick;
                boyonAspectVelocity += 0.3f;
            }
        }
        else if (!isDancing && !isFalling)
        {
            // Rolled once per physics step, so the chance per second grows with the fixed timestep
            // rate.
            if (type == CellController.CellType.character && UnityEngine.Random.Range(0.0f, 1.0f) < 0.0002f)
            {
                isDancing = true;
                dancingParam = 0;
            }

            if (type == CellController.CellType.character && UnityEngine.Random.Range(0.0f, 1.0f) < 0.001f)
            {
                boyonAspectVelocity += 0.05f;
            }
        }
        float rotate = 0.0f;
        if (isDancing)
        {
            // A full dance lasts 2π/0.03, about 210 physics steps; outside a dance the value
            // halves each step so the cell settles upright.
            dancingParam += 0.03f;
            if (dancingParam > Mathf.PI * 2)
            {
                dancingParam = 0;
                isDancing = false;
            }
        }
        else
        {
            dancingParam *= 0.5f;
        }
        float a = Mathf.Sin(dancingParam);
        // Cubing the sine keeps the tilt small near the start and peaks at ±30 degrees.
        rotate = a * a * a * 30;
        rectTransform.localRotation = Quaternion.Euler(0, 0, rotate);
        var pri = Mathf.Sin(Mathf.PI / 180 * rotate);
        // The pivot moves with the tilt, by up to sin(30°)×0.3 = 0.15 sideways and 0.075 down.
        posx += pri * 0.3f;
        posy -= Mathf.Abs(pri) * 0.15f;

        rectTransform.localScale = new Vector3(boyonBody * boyonAspect, boyonBody * 1 / boyonAspect, 1);
        // Changing a RectTransform's pivot also moves its drawn rect, which is how the spring and
        // tilt offsets show on screen.
        rectTransform.pivot = new Vector2(0.5f + posx, 0.5f + posy);
    }

    public void HitPurun(float power)
    {
        // Adds to the aspect velocity, e.g. power 2 gives 0.1×2 = 0.2.
        boyonAspectVelocity += BoyonBodySpring * power;
    }

    public void OnFallStart()
    {
        isFalling = true;
    }

    public void OnFallEnd()
    {
        isFalling = false;
    }

    public void AddPositionDelta(float x, float y)
    {
        var p = rectTransform.position;
        p.x += x;
        p.y += y;
        rectTransform.position = p;
    }

    /// <summary>
    /// Connection 0 shows sprite 3, while 1 and 2 show sprite 0; any change of value gives a small
    /// squash, and entering 2 restarts the two-second pulse clock so the first pulse comes on a
    /// later tick rather than at once.
    /// </summary>
    public void OnConnect(int connection)
    {
        
        if (_connection != connection)
        {
            // 繋がった
            boyonAspectVelocity += 0.05f;
            if (connection == 2)
            {
                // プルンタイマー初期化
                prevPurunTick = Mathf.FloorToInt(Time.time) / 2;
            }
        }

        if (connection == 0)
        {
            SetImage(3);
        }
        else if (connection == 1)
        {
            SetImage(0);
        }
        else if (connection == 2)
        {
            SetImage(0);
        }
        _connection = connection;
    }

    public enum CellType {
        character,
        bomb,
        box,
        examcell,
    }
}
