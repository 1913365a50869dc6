/*
 * Runs one play of a tap-to-clear puzzle on a maxrow by maxcol grid of CellController objects held
 * in cells[row, col], with row 0 at the top. Start masks the scene, and IStart waits for character
 * staging, then builds skills and board in InitializeGame. A tap flows through OnClickCell: it
 * picks a same-attribute group or a bomb blast, then calls DestroyCells and AddScore, may place a
 * new bomb, and lets Fall refill the columns; the board is reshuffled if nothing is clearable.
 * Update slides falling cells, counts down the chain window, fires skills with full gauges and
 * calls GameEnd once taps run out. isGameActive and the static isSkillStaging gate input
 * throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// パズル本体 (D03PuzzleGameScene)。盤面・タップ・連鎖・落下補充・爆弾/宝箱・スキル・終了を受け持つ。
/// </summary>
public class PuzzleGameController : MonoBehaviour
{
    /// <summary>
    /// Per-attribute settings. The default array has celltypecount + 1 entries, so an attribute id
    /// indexes it directly.
    /// </summary>
    [Serializable]
    public class CellData
    {
        public CellController.CellType celltype;
        public bool sidedamage;
        public List<Sprite> sprites;
    }

    /// <summary>
    /// Static, so the value outlives the scene object. InitializeGame resets it, and each clearing
    /// tap subtracts the tap cost.
    /// </summary>
    public static int remainTapCount;
    static string probabilityText;

    /// <summary>
    /// Grid size in cells. GetCellPosition places row 0 at the top and col 0 at the left, cellSize
    /// board units apart.
    /// </summary>
    public int maxrow = 7;
    public int maxcol = 6;
    public float cellSize = 150f;
    public RectTransform board;
    public GameObject prefabCell;
    public GameObject prefabDebugText;
    public GameObject prefabPopText;
    public CellData[] cellData = DefaultCellData();

    public PuzzleGameStagingController stagingctrl;
    public PuzzleResultCanvasController resultctrl;
    public MenuWindowController menuctrl;
    public Text remainTapText;
    public Text scoreText;
    public Text chainText;
    public Slider[] skillGauges;

    public bool isGameActive;
    public int characterAttributeID;
    public int score { get; private set; }
    public int chain { get; private set; }
    public int maxchain { get; private set; }
    public int boxcount { get; private set; }
    public int skillcount { get; private set; }
    /// <summary>
    /// Count of removed cells per attribute id. It drives ShowSerifByCondition and is posted by
    /// IGameEnd.
    /// </summary>
    public int[] deletecell { get; private set; }

    /// <summary>
    /// A null slot is a hole left by DestroyCells, which Fall fills in the same tap. Each cell's
    /// row and col must match its slot, because the GetCell(cell.row, cell.col) != cell checks rely
    /// on it.
    /// </summary>
    CellController[,] cells;
    /// <summary>
    /// Seconds left in which the next clearing tap extends the chain. Each clear refreshes it, and
    /// Update counts it down.
    /// </summary>
    float chainTimer;
    PuzzleDataController.ResponsePuzzleStart startdata;
    List<PuzzleGameSkill.PuzzleSkill> skills = new List<PuzzleGameSkill.PuzzleSkill>();
    /// <summary>
    /// Skills with a running effect. Update drops each one once its isActive turns false.
    /// </summary>
    List<PuzzleGameSkill.PuzzleSkill> activeSkills = new List<PuzzleGameSkill.PuzzleSkill>();

    static CellData[] DefaultCellData()
    {
        CellData[] data = new CellData[PuzzleDataController.celltypecount + 1];
        for (int i = 0; i < data.Length; i++)
        {
            // 7=爆弾, 8=宝箱(隣が消えると削れる)
            data[i] = new CellData();
            // Index 7 becomes a bomb, index 8 a box that takes side damage, and every other index
            // a character cell.
            data[i].celltype = i == 7 ? CellController.CellType.bomb : i == 8 ? CellController.CellType.box : CellController.CellType.character;
            data[i].sidedamage = i == 8;
        }
        return data;
    }

    public static void SetDebugText(string text)
    {
        probabilityText = text;
    }

    void Start()
    {
        SceneDirector.Mask();
        StartCoroutine(IStart());
    }

    IEnumerator IStart()
    {
        PuzzleDataController pdc = PuzzleDataController.GetController();
        // Without a start response there is nothing to build the board from, so the scene goes
        // back to the ready screen.
        if (pdc.result_PuzzleStart == null || pdc.result_PuzzleStart.response == null)
        {
            SceneDirector.ShowPuzzleReadyScene();
            yield break;
        }
        yield return StartCoroutine(stagingctrl.ICharaDataInitilize(new List<PuzzleGameStagingController.CharacterData> {
            new PuzzleGameStagingController.CharacterData("kurose", new Vector2(-250f, 0f), new Vector2(400f, 600f), Color.white),
            new PuzzleGameStagingController.CharacterData("shirotani", new Vector2(250f, 0f), new Vector2(400f, 600f), Color.white) }));
        InitializeGame();
        SceneDirector.FadeIn();
        BGMController.GetController().PlayBGM(BGMController.BGMType.PuzzleGame);
        VoiceController.GetController().PlayVoice(stagingctrl.voice_loadEnd);
        SEController.GetController().PlaySE(SEController.SEType.PuzzleCountDown);
        // isGameActive stays false until the Ready message calls back, so taps during the
        // countdown are ignored.
        stagingctrl.ShowBigMessage("Ready", () =>
        {
            stagingctrl.ShowBigMessage("Start", null);
            isGameActive = true;
        });
    }

    /// <summary>
    /// 開始レスポンスからスキル・盤面・タップ数を作る。
    /// </summary>
    void InitializeGame()
    {
        startdata = PuzzleDataController.GetController().result_PuzzleStart.response;
        // The flag is static and would otherwise carry over from a previous play.
        PuzzleGameStagingController.isSkillStaging = false;
        remainTapCount = PuzzleDataController.GetStartTapCount();
        score = chain = maxchain = boxcount = skillcount = 0;
        deletecell = new int[PuzzleDataController.celltypecount + 1];
        PuzzleDataController.AvatarEffect leader = PuzzleDataController.GetAvatarEffect(1);
        characterAttributeID = leader != null ? leader.avatar_attribute_id : 0;

        skills.Clear();
        activeSkills.Clear();
        foreach (PuzzleDataController.AvatarEffect effect in PuzzleDataController.GetAllAvatarEffects())
        {
            // Only avatars with a non-empty active code get a skill object. The skill is also
            // stored back on effect.active.skill.
            if (effect == null || effect.active == null || string.IsNullOrEmpty(effect.active.code)) continue;
            effect.active.skill = CreateSkill(effect.active.code);
            effect.active.skill.Initialize(effect, effect.active);
            skills.Add(effect.active.skill);
        }

        cells = new CellController[maxrow, maxcol];
        int[] weights = PuzzleDataController.GetCellProbabilities();
        int[] hps = PuzzleDataController.GetCellHP();
        for (int row = 0; row < maxrow; row++)
        {
            for (int col = 0; col < maxcol; col++)
            {
                CreateCell(row, col, DrawAttribute(weights), hps);
            }
        }
        UpdateCells();
        UpdateUIs();
    }

    // code "接頭辞_名前" の名前でスキルを選ぶ。boost/score/cellprob は PuzzleDataController が効果を読む
    static PuzzleGameSkill.PuzzleSkill CreateSkill(string code)
    {
        // The code must contain an underscore, or [1] throws. "a_shuffle" gives SkillShuffle and
        // "a_change2" gives SkillChange; unknown names get a plain PuzzleSkill.
        string name = code.Split('_')[1];
        if (name.StartsWith("change")) return new SkillChange();
        if (name.StartsWith("delete")) return new SkillDelete();
        if (name == "shuffle") return new SkillShuffle();
        if (name == "addtap") return new SkillAddTap();
        return new PuzzleGameSkill.PuzzleSkill();
    }

    void Update()
    {
        // Falls keep animating while the game is paused or over.
        UpdateFall();
        if (!isGameActive) return;

        PuzzleDataController.UpdateSkill();
        // The chain window is frozen while a skill cut-in plays.
        if (!PuzzleGameStagingController.isSkillStaging) chainTimer -= Time.deltaTime;
        // Iterates a copy because finished skills are removed from activeSkills inside the loop.
        foreach (PuzzleGameSkill.PuzzleSkill skill in activeSkills.ToArray())
        {
            if (skill.isActive) continue;
            // スキル終了
            activeSkills.Remove(skill);
            stagingctrl.ShowSkillAnimation(false, skill.effect, null);
            if (activeSkills.Count == 0) BGMController.GetController().PlayBGM(BGMController.BGMType.PuzzleGame);
        }
        if (!PuzzleGameStagingController.isSkillStaging)
        {
            // At most one skill fires per frame: the first in skills order whose gauge reached a
            // positive maximum. The game only ends on a frame with no full gauge, so a gauge that
            // fills at zero taps still fires.
            PuzzleGameSkill.PuzzleSkill full = skills.Find(s => !s.isActive && 0 < s.skillGaugeMax && s.skillGaugeMax <= s.skillGauge);
            if (full != null) FireSkill(full);
            else if (remainTapCount <= 0) GameEnd();
        }
        UpdateUIs();
    }

    // ゲージが満ちたらカットインの後にスキル発動
    void FireSkill(PuzzleGameSkill.PuzzleSkill skill)
    {
        // Resetting the gauge before the cut-in keeps the next frame's search from picking the
        // same skill again.
        skill.skillGauge = 0;
        skillcount++;
        SEController.GetController().PlaySE(SEController.SEType.SkillLaunch);
        stagingctrl.ShowSkillAnimation(true, skill.effect, () =>
        {
            skill.StartSkill();
            // Only skills that stay active after StartSkill and are not once-type are tracked. The
            // skill BGM starts with the first of them.
            if (skill.isActive && skill.type != PuzzleGameSkill.PuzzleSkill.skillType.once && !activeSkills.Contains(skill))
            {
                activeSkills.Add(skill);
                BGMController.GetController().PlayBGM(BGMController.BGMType.PuzzleGameOnSlillActive);
            }
            UpdateCells();
        });
    }

    public Vector3 GetCellPosition(int row, int col)
    {
        // Centres the grid on the board before TransformPoint maps it to world space. With maxcol
        // 6 and cellSize 150, col 0 sits at x = -375 and col 5 at 375. With maxrow 7, row 0 is at
        // y = 450 and row 6 at -450.
        return board.TransformPoint(new Vector3((col - (maxcol - 1) / 2f) * cellSize, ((maxrow - 1) / 2f - row) * cellSize, 0f));
    }

    public CellController GetCell(int row, int col)
    {
        // Out-of-range indices return null, so neighbour and blast searches can probe past the
        // edges.
        return (0 <= row && row < maxrow && 0 <= col && col < maxcol) ? cells[row, col] : null;
    }

    CellController CreateCell(int row, int col, int attribute_id, int[] hps)
    {
        GameObject obj = Instantiate(prefabCell);
        obj.transform.SetParent(board);
        obj.transform.localScale = new Vector3(1f, 1f, 1f);
        CellController cell = obj.GetComponent<CellController>();
        // 4 引数版と同じく hp を先に入れる (GetCellHP を 1 セルごとに引かない)
        cell.hp = hps[attribute_id];
        cell.Initialize(this, row, col, attribute_id, cell.hp);
        // Overwrites the slot without touching any cell already there, so callers clear or destroy
        // the old one themselves.
        cells[row, col] = cell;
        return cell;
    }

    // 出現率の重みで属性を引く
    int DrawAttribute(int[] weights)
    {
        // Weight 0 counts in the sum, but index 0 is never returned. With weights {0, 10, 20, 30},
        // sum is 60, and r = 15 passes index 1 (15 - 10 = 5) and returns 2. A draw left over when
        // weights[0] is positive falls back to 1.
        int sum = 0;
        foreach (int w in weights) sum += w;
        int r = UnityEngine.Random.Range(0, sum);
        for (int i = 1; i < weights.Length; i++)
        {
            if (r < weights[i]) return i;
            r -= weights[i];
        }
        return 1;
    }

    // 上下左右でつながった同じ属性のセル
    List<CellController> GetGroup(CellController cell)
    {
        // Breadth-first flood fill: the list grows while i walks it. Only attribute_id is
        // compared, so any cell type with a matching id joins.
        List<CellController> group = new List<CellController> { cell };
        for (int i = 0; i < group.Count; i++)
        {
            foreach (CellController n in GetNeighbours(group[i]))
            {
                if (n.attribute_id == cell.attribute_id && !group.Contains(n)) group.Add(n);
            }
        }
        return group;
    }

    List<CellController> GetNeighbours(CellController c)
    {
        List<CellController> list = new List<CellController>();
        // Only the four orthogonal neighbours count; diagonals never connect.
        foreach (CellController n in new CellController[] { GetCell(c.row - 1, c.col), GetCell(c.row + 1, c.col), GetCell(c.row, c.col - 1), GetCell(c.row, c.col + 1) })
        {
            if (n != null) list.Add(n);
        }
        return list;
    }

    // 爆弾の周囲 GetBombPower マス。巻き込んだ爆弾も誘爆する
    List<CellController> GetBombCells(CellController bomb)
    {
        int power = PuzzleDataController.GetBombPower();
        List<CellController> list = new List<CellController> { bomb };
        // Each bomb in the list adds the square of side 2 × power + 1 around it, such as 3 by 3
        // for power 1. Non-bomb entries only take part as victims.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].type != CellController.CellType.bomb) continue;
            for (int r = list[i].row - power; r <= list[i].row + power; r++)
            {
                for (int c = list[i].col - power; c <= list[i].col + power; c++)
                {
                    CellController n = GetCell(r, c);
                    if (n != null && !list.Contains(n)) list.Add(n);
                }
            }
        }
        return list;
    }

    bool HasMove()
    {
        int terms = PuzzleDataController.GetTermsOfCellDestory();
        foreach (CellController c in cells)
        {
            // Any bomb counts as a move and a box never does. A character cell counts once its
            // group reaches the clear threshold.
            if (c != null && (c.type == CellController.CellType.bomb || (c.type == CellController.CellType.character && terms <= GetGroup(c).Count))) return true;
        }
        return false;
    }

    public void OnClickCell(CellController cell)
    {
        // The slot check rejects cells that are no longer in the slot their row and col name.
        if (!isGameActive || remainTapCount <= 0 || PuzzleGameStagingController.isSkillStaging || GetCell(cell.row, cell.col) != cell) return;

        bool isBomb = cell.type == CellController.CellType.bomb;
        List<CellController> targets = isBomb ? GetBombCells(cell) : GetGroup(cell);
        // Boxes never clear by tap, but a bomb always detonates regardless of blast size.
        if (cell.type == CellController.CellType.box || (!isBomb && targets.Count < PuzzleDataController.GetTermsOfCellDestory()))
        {
            // 消せない: 揺れるだけでタップは減らない
            foreach (CellController c in targets) c.HitPurun(1f);
            SEController.GetController().PlaySE(SEController.SEType.CellTap);
            return;
        }

        // The cost is truncated to int before it is subtracted.
        remainTapCount -= (int)PuzzleDataController.GetSkillTapBoostTapCostValue();
        // A clear inside the chain window extends the chain; otherwise the chain restarts at 1.
        chain = 0 < chainTimer ? chain + 1 : 1;
        chainTimer = PuzzleDataController.GetChainTime(chain);
        maxchain = Math.Max(maxchain, chain);
        int bombterms = PuzzleDataController.GetTermsOfBomb();
        // Only character groups can spawn a bomb, and a threshold of 0 or less disables spawning.
        bool createBomb = !isBomb && 0 < bombterms && bombterms <= targets.Count;
        // Saved so the new bomb lands where the tap was.
        int row = cell.row, col = cell.col;

        List<CellController> deleted = DestroyCells(targets);
        AddScore(cell, deleted, chain);
        // Placed into the emptied slot before Fall, so it drops with the rest of its column.
        if (createBomb) CreateCell(row, col, 7, PuzzleDataController.GetCellHP());
        Fall();

        SEController.GetController().PlaySE(isBomb ? SEController.SEType.PuzzleBomb : 0 < activeSkills.Count ? SEController.SEType.PuzzleCellDeleteOnSkillActive : SEController.SEType.PuzzleCellDelete);
        // Fewer than 5 cleared cells play the S clips, 5 to 9 the M clips, and 10 or more the L
        // clips.
        PlayVoice(isBomb ? stagingctrl.voice_Delete_Bomb : deleted.Count < 5 ? stagingctrl.voice_Delete_S : deleted.Count < 10 ? stagingctrl.voice_Delete_M : stagingctrl.voice_Delete_L);
        // Exact comparisons, so a cost that skips past 10 or 5 plays no reminder.
        if (remainTapCount == 10) PlayVoice(stagingctrl.voice_ReachRemainTap10);
        if (remainTapCount == 5) PlayVoice(stagingctrl.voice_ReachRemainTap5);
        stagingctrl.DanceChara(deleted.Count < 10 ? 0 : 1, deleted.Count);
        ShowSerifByCondition();

        PuzzleDataController.ClickedCell();
        PuzzleDataController.CheckEnd();
        // No clearable cell is left, so the board gets maxrow × maxcol swaps (42 on 7 by 6) per
        // try, up to 10 tries.
        if (!HasMove()) ShuffleCells(maxrow * maxcol, 10);
        UpdateCells();
        UpdateUIs();
    }

    // ドラッグ中は指の下のグループを強調する
    public void OnPointerEnterCell(CellController cell)
    {
        // Highlight level 2 shows only for clearable groups. OnPointerExitCell restores levels
        // through UpdateCells.
        if (!isGameActive || GetCell(cell.row, cell.col) != cell) return;
        List<CellController> group = GetGroup(cell);
        if (group.Count < PuzzleDataController.GetTermsOfCellDestory()) return;
        foreach (CellController c in group) c.OnConnect(2);
    }

    public void OnPointerExitCell(CellController cell)
    {
        if (isGameActive) UpdateCells();
    }

    // 消えるセルを盤面から外す。宝箱は消えたセルの隣で 1 ずつ削れ、0 で壊れる
    List<CellController> DestroyCells(List<CellController> targets)
    {
        List<CellController> deleted = new List<CellController>();
        List<CellController> hit = new List<CellController>();
        // Boxes inside the targets, such as those caught in a blast, are hit rather than removed
        // outright.
        foreach (CellController c in targets) (c.type == CellController.CellType.box ? hit : deleted).Add(c);
        foreach (CellController c in deleted)
        {
            foreach (CellController n in GetNeighbours(c))
            {
                // Each side-damage neighbour is added once, so a box touching several cleared
                // cells loses only 1 hp per tap.
                if (n.sidedamage && !targets.Contains(n) && !hit.Contains(n)) hit.Add(n);
            }
        }
        foreach (CellController c in hit)
        {
            c.hp--;
            c.HitPurun(1f);
            c.UpdateCell();
            // A box at 0 hp joins deleted and then counts toward the gauge, boxcount and
            // deletecell like any cleared cell.
            if (c.hp <= 0) deleted.Add(c);
        }
        PuzzleDataController.ChargeSkillGauge(deleted);
        foreach (CellController c in deleted)
        {
            if (c.type == CellController.CellType.box) boxcount++;
            deletecell[c.attribute_id]++;
            cells[c.row, c.col] = null;
            c.DestoryCell();
        }
        return deleted;
    }

    // 列ごとに下へ詰め、空いた分を上から補充する。位置は Update で落とす
    void Fall()
    {
        int[] weights = PuzzleDataController.GetCellProbabilities();
        int[] hps = PuzzleDataController.GetCellHP();
        for (int col = 0; col < maxcol; col++)
        {
            // bottom is the lowest free row. Take a column with rows 6 and 4 empty: row 5 moves to
            // 6, row 3 to 5, and rows 2 to 0 move to rows 4 to 2. That leaves bottom = 1, so rows
            // 1 and 0 get new cells.
            int bottom = maxrow - 1;
            for (int row = maxrow - 1; 0 <= row; row--)
            {
                CellController c = cells[row, col];
                if (c == null) continue;
                cells[row, col] = null;
                cells[bottom, col] = c;
                c.row = bottom--;
                c.UpdateCell();
            }
            for (int row = bottom; 0 <= row; row--)
            {
                CellController c = CreateCell(row, col, DrawAttribute(weights), hps);
                // Each new cell starts bottom + 1 rows above its slot. In the example, row 1
                // starts at row -1 and row 0 at row -2, stacked just above the board in order.
                c.AddPositionDelta(0f, GetCellPosition(row - bottom - 1, col).y - GetCellPosition(row, col).y);
            }
        }
    }

    void UpdateFall()
    {
        if (cells == null) return;
        // Speed is ten row heights per second. Only cells above their slot move, and a gap under
        // 0.01 counts as landed. A step is clamped to the remaining distance, so the last frame
        // lands exactly and triggers OnFallEnd and a wobble.
        float speed = (GetCellPosition(0, 0).y - GetCellPosition(1, 0).y) * 10f * Time.deltaTime;
        foreach (CellController c in cells)
        {
            if (c == null) continue;
            float dy = GetCellPosition(c.row, c.col).y - c.Pos.y;
            if (-0.01f <= dy) continue;
            c.OnFallStart();
            c.AddPositionDelta(0f, Math.Max(dy, -speed));
            if (-speed <= dy)
            {
                c.OnFallEnd();
                c.HitPurun(1f);
            }
        }
    }

    /// <summary>
    /// 1 セル = (基本スコア + 個数ボーナス × (個数-1) + キャラボーナス) × セル倍率。合計にスコア倍率・ブースト・連鎖倍率を掛ける。
    /// </summary>
    public void AddScore(CellController tapped, List<CellController> targets, int chaincount)
    {
        float[] cellbonus = PuzzleDataController.CellScoreBonus();
        AvatarAPI.ResponseAvatarDeckAPI prepare = PuzzleDataController.GetController().result_PuzzlePrepare.response;
        float add = 0;
        List<int> done = new List<int>();
        foreach (CellController c in targets)
        {
            // 属性ごとに 1 回だけ計算して個数を掛ける
            if (done.Contains(c.attribute_id)) continue;
            done.Add(c.attribute_id);
            // Each attribute is scored once and multiplied by its count, but the size bonus uses
            // the total target count. For 4 cells of one attribute, with base 100, bonus 10,
            // character bonus 0 and cell bonus 1: 4 × (100 + 10 × 3) = 520.
            add += targets.FindAll(x => x.attribute_id == c.attribute_id).Count * cellbonus[c.attribute_id] * (PuzzleDataController.GetBaseScore(c.attribute_id)
                + PuzzleDataController.GetBaseScoreBonus(c.attribute_id) * (targets.Count - 1) + PuzzleDataController.GetCharacterBonus(c, prepare));
        }
        PuzzleDataController.AvatarEffect puzzle = startdata.puzzle;
        // With chain 3, threshold 5 and low ratio 0.1, the multiplier is 1 + 2 × 0.1 = 1.2. The
        // 520 above becomes 624 when the other bonuses are 1, and the product is truncated to int.
        float chainratio = 1f + Math.Max(chaincount - 1, 0) * (chaincount < puzzle.chain_threshold ? puzzle.chain_ratio_low : puzzle.chain_ratio_high);
        int value = (int)(add * PuzzleDataController.GetScoreBonus() * PuzzleDataController.GetSkillTapBoostBonusValue() * chainratio);
        score += value;
        // tapped may be null to add score without a pop-up.
        if (tapped != null) PopText(tapped.Pos, "+" + value);
    }

    public List<CellController> GetCellControllersRandom(int count, List<int> excludeAttributes)
    {
        List<CellController> list = GetCellControllers(excludeAttributes);
        // Fisher-Yates shuffle, then the first count cells are taken. Asking for more cells than
        // exist returns all of them.
        for (int i = list.Count - 1; 0 < i; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            CellController tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
        return list.GetRange(0, Math.Min(count, list.Count));
    }

    // rows, cols は "2,5" のような 1 始まりの番号。0 は指定なし
    public List<CellController> GetCellControllersLine(string rows, string cols, List<int> excludeAttributes)
    {
        List<int> r = ParseLines(rows);
        List<int> c = ParseLines(cols);
        // Converts to 0-based indices: "2,5" matches cells on board row 1 or 4. The result is the
        // union of the listed rows and columns, and non-numeric parts are dropped.
        return GetCellControllers(excludeAttributes).FindAll(x => r.Contains(x.row + 1) || c.Contains(x.col + 1));
    }

    static List<int> ParseLines(string text)
    {
        List<int> list = new List<int>();
        foreach (string s in (text ?? "").Split(','))
        {
            int n;
            if (int.TryParse(s, out n)) list.Add(n);
        }
        return list;
    }

    List<CellController> GetCellControllers(List<int> excludeAttributes)
    {
        List<CellController> list = new List<CellController>();
        foreach (CellController c in cells)
        {
            // excludeAttributes must not be null.
            if (c != null && !excludeAttributes.Contains(c.attribute_id)) list.Add(c);
        }
        return list;
    }

    // 変換演出の後で action を呼ぶ。待つ間に消えたセルは外す
    public void ChangeEffect(List<CellController> targets, UnityAction action)
    {
        SEController.GetController().PlaySE(SEController.GetController().PuzzleChangeStart);
        foreach (CellController c in targets) c.HitPurun(3f);
        DOVirtual.DelayedCall(0.5f, () =>
        {
            // Filters the caller's list in place, also dropping cells that fell to another slot
            // during the 0.5 s wait.
            targets.RemoveAll(c => GetCell(c.row, c.col) != c);
            action();
            SEController.GetController().PlaySE(SEController.GetController().PuzzleChangeEnd);
        });
    }

    public void UpdateCells()
    {
        int terms = PuzzleDataController.GetTermsOfCellDestory();
        HashSet<CellController> done = new HashSet<CellController>();
        foreach (CellController c in cells)
        {
            // done ensures each group is evaluated once. Connect level is 1 for clearable groups
            // and non-character cells, and 0 for groups below the threshold.
            if (c == null || done.Contains(c)) continue;
            List<CellController> group = GetGroup(c);
            foreach (CellController g in group)
            {
                g.OnConnect(g.type != CellController.CellType.character || terms <= group.Count ? 1 : 0);
                g.UpdateCell();
                done.Add(g);
            }
        }
    }

    // 削除スキル: 消したセルの場所に attribute_id のセルを置く
    public void DeleteSkill(List<CellController> targets, int attribute_id)
    {
        int[] hps = PuzzleDataController.GetCellHP();
        foreach (CellController c in targets)
        {
            if (c.type == CellController.CellType.box) boxcount++;
            deletecell[c.attribute_id]++;
            // The new cell takes the slot before the old one is destroyed, and no Fall follows. No
            // score is added and no gauge is charged here.
            CreateCell(c.row, c.col, attribute_id, hps);
            c.DestoryCell();
        }
        UpdateCells();
        UpdateUIs();
    }

    // count 回入れ替える。消せる組がなければ tries 回までやり直す
    public void ShuffleCells(int count, int tries)
    {
        // Attributes 7 and 8 stay put. Swapping attributes instead of objects keeps every cell's
        // row and col valid, and a pair may be the same cell.
        List<CellController> targets = GetCellControllers(new List<int> { 7, 8 });
        if (targets.Count < 2) return;
        for (int t = 0; t < tries; t++)
        {
            for (int i = 0; i < count; i++)
            {
                CellController a = targets[UnityEngine.Random.Range(0, targets.Count)];
                CellController b = targets[UnityEngine.Random.Range(0, targets.Count)];
                int attribute_id = a.attribute_id;
                a.ChangeCellAttribute(b.attribute_id);
                b.ChangeCellAttribute(attribute_id);
            }
            // After all tries miss, the board is kept as last shuffled.
            if (HasMove()) break;
        }
        UpdateCells();
    }

    public void AddTapPopText(int count)
    {
        PopText(remainTapText.transform.position, "+" + count);
        UpdateUIs();
    }

    void PopText(Vector3 pos, string text)
    {
        GameObject obj = Instantiate(prefabPopText);
        obj.transform.SetParent(board);
        obj.transform.position = pos;
        obj.transform.localScale = new Vector3(1f, 1f, 1f);
        obj.GetComponent<PopText>().SetText(text);
    }

    public void UpdateUIs()
    {
        remainTapText.text = "" + remainTapCount;
        scoreText.text = "" + score;
        // The chain label shows only from chain 2 upward while the window is open.
        chainText.text = (1 < chain && 0 < chainTimer) ? chain + " Chain" : "";
        for (int i = 0; i < skillGauges.Length && i < startdata.avatar.Length; i++)
        {
            PuzzleGameSkill.PuzzleSkill s = startdata.avatar[i].GetPuzzleSkill();
            // The slider reads 0 without a skill or gauge maximum and full while the skill runs.
            // Otherwise it shows the fill ratio capped at 1.
            skillGauges[i].value = (s == null || s.skillGaugeMax <= 0) ? 0f : s.isActive ? 1f : Math.Min(s.skillGauge / s.skillGaugeMax, 1f);
        }
    }

    void PlayVoice(List<AudioClip> clips)
    {
        if (clips != null && 0 < clips.Count) VoiceController.GetController().PlayVoice(clips[UnityEngine.Random.Range(0, clips.Count)]);
    }

    // cond_cell の属性を cond_count 個消したらセリフ (cond_cell 0 は最初の消去で)
    void ShowSerifByCondition()
    {
        if (startdata.serif == null) return;
        foreach (PuzzleDataController.Serif s in startdata.serif)
        {
            // At most one line is shown per call: the first unplayed one whose count is reached.
            // Out-of-range cond_cell values are skipped.
            if (s.isPlayed || s.cond_cell < 0 || deletecell.Length <= s.cond_cell || deletecell[s.cond_cell] < s.cond_count) continue;
            s.isPlayed = true;
            stagingctrl.ShowSerif(s.right_flag == 1, s.serif, 0f);
            return;
        }
    }

    void GameEnd()
    {
        // Cleared first so Update does not call GameEnd again on later frames.
        isGameActive = false;
        SEController.GetController().PlaySE(SEController.SEType.PuzzleFinish);
        stagingctrl.ShowBigMessage("End", null);
        StartCoroutine(IGameEnd());
    }

    // puzzle_end を送り、結果画面を出す。失敗時は再送 (APIManager のモーダル) を待つ
    IEnumerator IGameEnd()
    {
        yield return new WaitForSeconds(2f);
        PuzzleDataController pdc = PuzzleDataController.GetController();
        List<int> gauges = new List<int>();
        // Exactly five avatar entries are read, so startdata.avatar must hold at least five. A
        // skill's current gauge is sent when one exists, otherwise the effect's skill_pt.
        for (int i = 0; i < 5; i++)
        {
            PuzzleDataController.AvatarEffect effect = startdata.avatar[i];
            gauges.Add(effect.GetPuzzleSkill() != null ? (int)effect.GetPuzzleSkill().skillGauge : effect.skill_pt);
        }
        // Cleared so the wait below ends only on this request's response with status 0.
        pdc.result_PuzzleEnd = null;
        yield return StartCoroutine(pdc.IGetPuzzleEnd(startdata.session, score, boxcount, skillcount, maxchain, deletecell, gauges));
        while (pdc.result_PuzzleEnd == null || pdc.result_PuzzleEnd.status != 0) yield return null;

        resultctrl.ShowResultCanvas(pdc.result_PuzzleEnd.response);
        // The buttons are found by hierarchy path, so those names must match.
        resultctrl.rectTransform_Result3.Find("Modal/Button_Retry").GetComponent<Button>().onClick.AddListener(OnClickRetry);
        resultctrl.rectTransform_Result3.Find("Modal/Button_Back_Result3").GetComponent<Button>().onClick.AddListener(OnClickBack);
    }

    public void OnClickRetry()
    {
        SceneDirector.ShowPuzzleReadyScene();
    }

    public void OnClickBack()
    {
        SceneDirector.ShowHomeScene();
    }

    public void OnClickMenuButton()
    {
        // Opening the menu pauses the game by clearing isGameActive. It is refused before Start
        // and after the end, when the flag is already false.
        if (!isGameActive) return;
        isGameActive = false;
        menuctrl.Initialize();
    }

    public void OnClickMenuPlay()
    {
        isGameActive = true;
        menuctrl.HideModal();
    }

    // メニューの「終了」: 結果を送らずに準備画面へ戻る
    public void ExitGame()
    {
        isGameActive = false;
        // Reset because the flag is static and would otherwise block taps in the next play.
        PuzzleGameStagingController.isSkillStaging = false;
        SceneDirector.ShowPuzzleReadyScene();
    }
}
