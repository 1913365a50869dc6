/*
 * Holds the puzzle start and end responses from the server and turns them into the numbers a
 * puzzle round runs on. The coroutines IGetPuzzleStart and IGetPuzzleEnd post forms through
 * APIManager and store the parsed JSON in result_PuzzleStart and result_PuzzleEnd on the
 * controller object that GetController finds or creates. Most static helpers call
 * GetAllAvatarEffects, which lists the stage puzzle, the static supportItem and each avatar from
 * the start response. They fold per-cell and per-avatar fields from those records into totals,
 * multipliers or arrays indexed by cell id 1 to celltypecount. The helpers therefore need a
 * completed start request first, and the static fields they read (supportItem, friend, puzzleID,
 * picked_puzzle_mission_id, enableBombCreate) must be set before the calls that use them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// A MonoBehaviour so coroutines can run on it; the instance keeps the request results, and the
/// static members reach them through GetController.
/// </summary>
public class PuzzleDataController : MonoBehaviour
{
    /// <summary>
    /// Top-level shape of the puzzle_start.php JSON; JsonUtility fills fields by name, so field
    /// names must match the JSON keys.
    /// </summary>
    [Serializable]
    public class PuzzleStartAPI:APIManager.ResponseBase
    {
        public ResponsePuzzleStart response;
    }
    /// <summary>
    /// Payload of a puzzle start. puzzle holds the stage's own effect, avatar holds the deck's
    /// effects and puzzle_cell holds the stage cell table, and the static helpers below read all
    /// three.
    /// </summary>
    [Serializable]
    public class ResponsePuzzleStart
    {
        public APIManager.Me me;
        public string session;
        public AvatarEffect puzzle;
        public PuzzleCell[] puzzle_cell;
        public AvatarEffect[] avatar;
        public Support support;
        public int puzzle_bg;
        public string box_file_id;
        public MissionController.Mission mission;
        public Serif[] serif;
        /// <summary>
        /// Not filled by JsonUtility; it has to be assigned in code after parsing.
        /// </summary>
        [NonSerialized]
        public AvatarAPI.UserDeck user_deck;
    }
    /// <summary>
    /// One line of text with a trigger condition. The constructor sets the text and conditions but
    /// leaves puzzle_id, count_y and cond_avatar at their defaults.
    /// </summary>
    [Serializable]
    public class Serif
    {
        public int id;
        public int puzzle_id;
        public int cond_cell;
        public int cond_count;
        public int avatar_attribute_id;
        public int right_flag;
        public string serif;
        public string avatar_id;
        /// <summary>
        /// Runtime flag only, not read from JSON, so each parsed Serif starts with it false.
        /// </summary>
        [NonSerialized]
        public bool isPlayed;

        public int count_y;
        public AvatarAPI.Avatar cond_avatar;
        public Serif(int id, int cond_cell, int cond_count, int avatar_attribute_id, int right_flag, string text, string cond_avatar_id)
        {
            this.id = id;
            this.cond_cell = cond_cell;
            this.cond_count = cond_count;
            this.avatar_attribute_id = avatar_attribute_id;
            this.right_flag = right_flag;
            this.serif = text;
            this.avatar_id = cond_avatar_id;
        }

        /// <summary>
        /// Debug dump; the cond(x,y) pair prints cond_cell and cond_count.
        /// </summary>
        public override string ToString()
        {
            string text = "";
            text += "text = " + serif + "\n";
            text += "cond(x,y) = (" + cond_cell + "," + cond_count + ")\n";
            text += "attribute = " + avatar_attribute_id + "\n";
            text += "right_flag = " + right_flag + "\n";
            text += "avatarID = " + avatar_id + "\n";
            return text;
        }
    }

    [Serializable]
    public class Support
    {
        public int tap;
        public int score_bonus;
        public int variety;
        public int treasure;
        public int bomb;
        public int gauge;
        /// <summary>
        /// Multi-line debug text with one field per line.
        /// </summary>
        public string ToString()
        {
            String ret="";
            ret += "tap: "+tap+"\n";
            ret += "score_bonus: "+score_bonus+"\n";
            ret += "variety: "+variety+"\n";
            ret += "treasure: "+treasure+"\n";
            ret += "bomb: "+bomb+"\n";
            ret += "gauge: "+gauge+"\n";
            return ret;
        }
    }
    
    /// <summary>
    /// Effect record shared by the stage puzzle, the support item and each deck avatar. Summing
    /// fields of these records across GetAllAvatarEffects gives the tap count, cell variety, bomb
    /// condition and chain condition.
    /// </summary>
    [Serializable]
    public class AvatarEffect
    {
        public int puzzle_id;
        public int level;
        public int ap;
        public int tap;
        public int cell_variety;
        public int cell_combination;
        public int bomb_cond;
        public int bomb_power;
        public int treasure_max;
        public int chain_threshold;
        public float chain_ratio_low;
        public float chain_ratio_high;
        public float sp_ratio_min;
        public float sp_ratio_max;
        public float heart_ratio_min;
        public float heart_ratio_max;
        public float exp_ratio_min;
        public float exp_ratio_max;
        public int exp_avatar;
        public string file_id_icon;
        public string file_id_cutin;
        public int avatar_attribute_id;
        public int skill_pt_required;
        public int skill_pt;
        public int rank_score_1;
        public int rank_score_2;
        public int rank_score_3;
        public int avatar_category_id;
        public float scorebonus;
        public float heart_bonus;
        public float sp_bonus;
        public float	latter_scorebonus;
        public float	latter_tapthreshold;
        public float	latter_minusratio;
        public float	cat_gaugeboost_ratio;
        public float	cat_gaugeboost_id;
        public int avatar_rank_id;
        public int file_id_card;
        public ActiveSkill active;

        public PuzzleCell[] cell;

        public int puzzle_type_id;
        public string name_enemy_1;
        public string name_enemy_2;
        public string name_enemy_3;
        public string file_id_enemy_1;
        public string file_id_enemy_2;
        public string file_id_enemy_3;

        /// <summary>
        /// Not part of the JSON; set only in code.
        /// </summary>
        [NonSerialized]
        public int count_threshold;

        public Texture2D cutinTexture;

        public int avatar_id;

        /// <summary>
        /// Creates one zero-valued PuzzleCell for each id from 0 to celltypecount, 15 entries in
        /// all, with puzzle_cell_id equal to the index. GetCellEffect therefore finds an entry for
        /// every id even when nothing else is set.
        /// </summary>
        public AvatarEffect(){
            cell = new PuzzleCell[celltypecount + 1];
            for (int i=0;i<cell.Length;i++) {
                cell[i] = new PuzzleCell();
                cell[i].puzzle_cell_id = i;
            }
        }
        /// <summary>
        /// Linear search that returns the first entry whose puzzle_cell_id matches. It returns null
        /// when cell is null or nothing matches, and callers treat that as contributing nothing.
        /// </summary>
        public PuzzleCell GetCellEffect(int attribute_id)
        {
            if (cell == null) {
                return null;
            }
            foreach (PuzzleCell puzzleCell in cell) {
                if (puzzleCell.puzzle_cell_id == attribute_id) {
                    return puzzleCell;
                }
            }
            return null;
        }
        public ActiveSkill GetActiveSkill()
        {
            if (active == null){
                return null;
            }
            else{
                return active;
            }    
        }
        /// <summary>
        /// Returns the runtime skill attached to active, which JSON never fills; returns null when
        /// there is no active skill.
        /// </summary>
        public PuzzleGameSkill.PuzzleSkill GetPuzzleSkill()
        {
            if (active == null){
                return null;
            }
            else{
                return active.skill;
            }
        }
    }
    
    

    /// <summary>
    /// Per-cell-id values. probability, life, score and bonus are added up across the stage table
    /// and the effects, and gaugeboost feeds GetSkillGaugeBonus.
    /// </summary>
    [Serializable]
    public class PuzzleCell
    {
        public int puzzle_id;
        public int puzzle_cell_id;
        public int probability;
        public int life;
        public int score;
        public int bonus;
        public float gaugeboost;
    }
    
    /// <summary>
    /// code is split on '_', and its second part chooses the kind of skill (score, cellprob or
    /// boost). custom1 to custom3 are numeric text parsed where they are used, and each defaults to
    /// "0".
    /// </summary>
    [Serializable]
    public class ActiveSkill
    {
        public int id;
        public string code;
        public string custom1 = "0";
        public string custom2 = "0";
        public string custom3 = "0";

        public int active_flag;
        public string name;
        public string description;
        public string created;
        public string updated;
        public float value;
        
        /// <summary>
        /// Runtime skill object, not read from JSON; every helper that tests skill.isActive needs
        /// it assigned.
        /// </summary>
        [NonSerialized]
        public PuzzleGameSkill.PuzzleSkill skill;
        public override string ToString()
        {
            return "code=" + code + ", value=" + value + ", custom1=" + custom1 + ", custom2=" + custom2 + ", custom3=" + custom3;
        }
    }

    /// <summary>
    /// Top-level shape of the puzzle_end.php JSON.
    /// </summary>
    [Serializable]
    public class PuzzleEndAPI:APIManager.ResponseBase
    {
        public ResponsePuzzleEnd response;
    }

    [Serializable]
    public class ResponsePuzzleEnd
    {
        public APIManager.Me me;
        public string session;
        public Result result;
        public Treasure[] treasure;
        public Treasure[] revenue;
        public Bonus bonus;
        public Friend friend;
        public PuzzlePreparationController.Mission puzzle_mission;
        public PuzzlePreparationController.UserPuzzleMission user_puzzle_mission;
    }

    [Serializable]
    public class Result
    {
        public int sp_before;
        public int heart_before;
        public int exp_before;
        public int score_before;

        public int sp;
        public int heart;
        public int exp;
        public int score;
        public int sp_bonus;
        public int heart_bonus;
        public int exp_bonus;
        public int score_bonus;
        public int rank;

        public int treasure;
    }

    [Serializable]
    public class Treasure
    {
        public float id;
        public string name;
        public float file_id_icon;
        public int quantity;
    }

    [Serializable]
    public class Bonus
    {
        public int puzzle_id;
        public int time_limit;
    }

    [Serializable]
    public class Friend
    {
        public int user_id;
        public int user_avatar_id;
        public int file_id_icon;
        public string nickname;
        public string introduction;
        public int level;
        public int friend_flag;
        public int friend_request_flag;
    }

    /// <summary>
    /// Number of cell types. Arrays built from it have celltypecount + 1 slots, so a cell id
    /// indexes them directly and slot 0 goes unused.
    /// </summary>
    public static int celltypecount = 14;
    public PuzzlePreparationController.PuzzlePrepare result_PuzzlePrepare;
    /// <summary>
    /// Second entry of GetAllAvatarEffects; it must be set before the helpers run.
    /// </summary>
    public static PuzzleDataController.AvatarEffect supportItem;
    /// <summary>
    /// Its user_avatar_id is sent as the sixth avatar in the start request.
    /// </summary>
    public static PuzzlePreparationController.Friend friend;
    /// <summary>
    /// Stage id posted by IGetPuzzleStart, together with picked_puzzle_mission_id.
    /// </summary>
    public static int puzzleID = 1;
    public static int picked_puzzle_mission_id = 0;
    public PuzzleDataController.PuzzleStartAPI result_PuzzleStart;
    private PuzzleGameSkill.PuzzleSkill puzzleskill_Puzzle;
    private PuzzleGameSkill.PuzzleSkill puzzleskill_Item;
    public PuzzleDataController.PuzzleEndAPI result_PuzzleEnd;
    /// <summary>
    /// When false, GetCellProbabilities sets the weight in slot 7 to 0.
    /// </summary>
    public static bool enableBombCreate = true;

    // Update is called once per frame
    void Update()
    {
        
    }
    /// <summary>
    /// Forwards the event to the skill of each effect that has an active skill. UpdateSkill and
    /// CheckEnd below do the same for their own events.
    /// </summary>
    public static void ClickedCell(){
        foreach (AvatarEffect item in GetAllAvatarEffects()){
            PuzzleGameSkill.PuzzleSkill puzzleskill = item.GetPuzzleSkill();
            if (puzzleskill != null){
                puzzleskill.ClickedCell();
            }
        }
    }

    public static void UpdateSkill(){
        foreach (AvatarEffect item in GetAllAvatarEffects()){
            PuzzleGameSkill.PuzzleSkill puzzleskill = item.GetPuzzleSkill();
            if (puzzleskill != null){
                puzzleskill.UpdateSkill();
            }
        }
    }

    public static void CheckEnd(){
        foreach (AvatarEffect item in GetAllAvatarEffects()){
            PuzzleGameSkill.PuzzleSkill puzzleskill = item.GetPuzzleSkill();
            if (puzzleskill != null){
                puzzleskill.CheckEnd();
            }
        }
    }

    /// <summary>
    /// Only avatars with category 1 to 6 whose skill is not yet active are charged. Charge is the
    /// count of cells in destorycells with the avatar's attribute, times the gauge bonus at the
    /// category index, times gaugeChargeMagnification, divided by 100. For example, 4 cells, bonus
    /// 1.2 and magnification 100 give 4 × 1.2 × 100 / 100 = 4.8.
    /// </summary>
    public static void ChargeSkillGauge(List<CellController> destorycells){
        List<AvatarEffect> avatars = GetAllAvatarEffects();
        foreach (AvatarEffect item in avatars){
            float[] gaugeBonuses = GetSkillGaugeBonus();
            if (item.avatar_category_id >=1 && item.avatar_category_id <=6){
                PuzzleGameSkill.PuzzleSkill puzzleskill = item.GetPuzzleSkill();
                if (puzzleskill != null && puzzleskill.isActive == false){
                    int destroyCount = 0;
                    foreach (CellController destorycell in destorycells){
                        if (destorycell.attribute_id.Equals(item.avatar_attribute_id)){
                            destroyCount++;
                        }
                    }
                    
                    float toChargeValue = destroyCount  * gaugeBonuses[item.avatar_category_id]  * puzzleskill.gaugeChargeMagnification / 100;
                    puzzleskill.skillGauge += toChargeValue;
                }
            }
        }
    }

    /// <summary>
    /// Sums cell_combination over the stage, the support item and the avatars, truncated to int.
    /// </summary>
    public static int GetTermsOfCellDestory(){
        List<AvatarEffect> avatars = GetAllAvatarEffects();
        float chaindestroycount = 0;
        foreach (AvatarEffect item in avatars){
            chaindestroycount += item.cell_combination;
        }
        return (int)chaindestroycount;
    }

    /// <summary>
    /// The base score for a cell id is every stage cell row with that id plus that id's entry in
    /// each effect. GetBaseScoreBonus below does the same with bonus.
    /// </summary>
    public static int GetBaseScore(int attribute_id){
        int score = 0;   
        
        foreach (PuzzleCell stageCell in PuzzleDataController.GetController().result_PuzzleStart.response.puzzle_cell) {
            if (stageCell.puzzle_cell_id == attribute_id){
                score += stageCell.score;
            }
        }

        foreach (AvatarEffect item in GetAllAvatarEffects()){
            PuzzleCell cell = item.GetCellEffect(attribute_id);
            if (cell != null){
                score += cell.score;
            }
        }
        
        return score;
    }
    public static int GetBaseScoreBonus(int attribute_id){
        int bonus = 0;   
        foreach (PuzzleCell stageCell in PuzzleDataController.GetController().result_PuzzleStart.response.puzzle_cell) {
            if (stageCell.puzzle_cell_id == attribute_id){
                bonus += stageCell.bonus;
            }
        }

        foreach (AvatarEffect item in GetAllAvatarEffects()){
            PuzzleCell cell = item.GetCellEffect(attribute_id);
            if (cell != null){
                bonus += cell.bonus;
            }
        }
        return bonus;
    }




    /// <summary>
    /// Adds puzzle_bonus_a + level × puzzle_bonus_b for each effect whose rank is found in response
    /// and whose avatar_attribute_id matches the deleted cell's attribute. For example, a = 2, b =
    /// 0.5 and level 10 give 2 + 10 × 0.5 = 7.
    /// </summary>
    public static float GetCharacterBonus(CellController deletedCell, AvatarAPI.ResponseAvatarDeckAPI response)
    {
        float add = 0;

        foreach (AvatarEffect item in GetAllAvatarEffects())
        {
            AvatarAPI.AvatarRank rank = AvatarAPI.GetAvatarRank(item.avatar_rank_id, response);

            if (rank != null)
            {
                float puzzle_bonus_a = rank.puzzle_bonus_a;
                float puzzle_bonus_b = rank.puzzle_bonus_b;
                if(deletedCell.attribute_id == item.avatar_attribute_id)
                {
                    add = add + puzzle_bonus_a + item.level * puzzle_bonus_b;
                } else
                {
                    add += 0;
                }
            }
        }
        return add;
    }

    /// <summary>
    /// Total starting taps from every effect, truncated to int.
    /// </summary>
    public static int GetStartTapCount(){
        float count = 0;
        foreach (AvatarEffect item in GetAllAvatarEffects()){
            count += item.tap;
        }
        return (int)count;
    }

    /// <summary>
    /// Starts from a percentage base of 100, adds each positive scorebonus and each positive
    /// custom1 of an active skill whose code kind is score, then returns a multiplier. Bonuses of
    /// 10 and 5 plus a skill of 20 give 135 / 100 = 1.35.
    /// </summary>
    public static float GetScoreBonus(){
        float bonus = 100;
        foreach (AvatarEffect item in GetAllAvatarEffects()){
            if (0 < item.scorebonus ){
                bonus += item.scorebonus;
            }
        }
        foreach (AvatarEffect item in GetAllAvatarEffects()){
            // The null and empty checks run before Split. The code needs a '_' so that index 1
            // exists, and skill must be assigned before isActive is read.
            if (item.active != null && !String.IsNullOrEmpty(item.active.code) && item.active.code.Split('_')[1] == "score" && item.active.skill.isActive){
                if (0 < float.Parse(item.active.custom1)){
                    bonus += float.Parse(item.active.custom1);
                }
            }
        }
        return bonus / 100;
    }

    /// <summary>
    /// Allowed number of cell kinds summed over every effect; GetCellProbabilities uses it as its
    /// variety budget.
    /// </summary>
    public static int GetCellVariety(){
        float variety = 0;
        foreach (AvatarEffect item in GetAllAvatarEffects()){
            variety +=item.cell_variety;
        }
        return (int)variety;
    }

    /// <summary>
    /// Builds spawn weights per cell id in four passes: the stage table, effects with a non-zero
    /// category, the variety limit, then active cellprob skills. Each pass is also written to the
    /// debug text.
    /// </summary>
    public static int[] GetCellProbabilities(){

        PuzzleCell[] cells = GetController().result_PuzzleStart.response.puzzle_cell;
        int[] ret = new int[celltypecount + 1];
        var limitdiffence = GetCellVariety();

        string text = "";
        for (int i = 1; i <= celltypecount; i++)
        {
            foreach (PuzzleCell cell in cells) {
                if (cell.puzzle_cell_id == i) {
                    ret[i] += cell.probability;
                }
            }
        }
        text += "Cell:     " + string.Join(", ", ret) + "\n";

        // Only effects whose avatar_category_id is not 0 add weight, so the stage and support
        // entries are skipped when their category is 0.
        foreach (AvatarEffect x in GetAllAvatarEffects()){
            if (x != null && x.avatar_category_id != 0) {
                text += $"Avatar({x.avatar_category_id}):  " + string.Join(", ", ret) + "\n";
                for (int i = 1; i <= celltypecount; i++)
                {
                    PuzzleCell effect = x.GetCellEffect(i);
                    if (effect != null) {
                        ret[i] += effect.probability;
                    }
                }
            }
        }
        // The variety budget keeps cells in the order 1, 2, 3, 4, 6, 5. A cell with weight keeps
        // it and uses one unit of budget, any other cell is set to 0, and ids 7 and up are not
        // limited. With a budget of 3 and weights 10,10,0,10,10,10 for ids 1 to 6, ids 1, 2 and 4
        // stay, and ids 3, 5 and 6 become 0.
        int maxlimit = limitdiffence;
        for (int i = 1; i <= 4; i++)
        {
            if (0 < limitdiffence && 0 < ret[i]) {
                limitdiffence -= 1;
            } else {
                ret[i] = 0;
            }
        }

        if (0 < limitdiffence && 0 < ret[6]) {
            limitdiffence -= 1;
        } else {
            ret[6] = 0;
        }

        if (0 < limitdiffence && 0 < ret[5]) {
            limitdiffence -= 1;
        } else {
            ret[5] = 0;
        }

        text += $"Variety={limitdiffence}/{maxlimit}: " + string.Join(", ", ret) + "\n";

        // Runs after the variety limit, so a cellprob skill can give weight back to a cell set to
        // 0. custom1 is the cell id and custom2 is the weight added, and a custom1 of 0 adds
        // nothing.
        foreach (AvatarEffect item in GetAllAvatarEffects()){
            if (item.active != null && !String.IsNullOrEmpty(item.active.code) && item.active.code.Split('_')[1] == "cellprob" && item.active.skill.isActive ){
                if (int.Parse(item.active.custom1) != 0){
                    text += $"\tCellProb: catID={item.avatar_category_id}, {AvatarAPI.GetAttributeName(int.Parse(item.active.custom1))} + { int.Parse(item.active.custom2) }\n";
                    ret[int.Parse(item.active.custom1)] += int.Parse(item.active.custom2);
                }
            }
        }
        text += "ProbSkill: " + string.Join(", ", ret) + "\n";

        // Total weight, used only in the debug text.
        int sum = 0;
        foreach (int element in ret)
            sum += element;

        //ボムの出現を制御
        if (!enableBombCreate){
            ret[7] = 0;
        }

        // Puts the final line first, so the debug output starts with the result and then lists
        // each pass.
        text = "<b>Probability</b>: " + string.Join(", ", ret) + " = " + sum + "\n" + text;
        PuzzleGameController.SetDebugText(text);
        return ret;
    }

    /// <summary>
    /// Bomb condition summed over every effect, truncated to int.
    /// </summary>
    public static int GetTermsOfBomb(){
        List<AvatarEffect> avatars = GetAllAvatarEffects();
        float bombCond = 0;
        foreach (AvatarEffect item in avatars){
            bombCond += item.bomb_cond;
        }
        return (int)bombCond;
    }

    /// <summary>
    /// Returns 1 whatever the effects are.
    /// </summary>
    public static int GetBombPower(){
        return 1;
    }

    /// <summary>
    /// Returns a fixed AP cost of 5.
    /// </summary>
    public static int GetAPCost(){
        return 5;
    }
    
    public static float GetFPBonus(){
        float bonus = 0f;

        foreach (AvatarEffect item in GetAllAvatarEffects())
        {
        }

        return bonus;
    }

    public static float GetSPBonus(){
        float bonus = 0f;
        foreach (AvatarEffect item in GetAllAvatarEffects())
        {
        }
        return bonus;
    }

    /// <summary>
    /// Life per cell id is the stage rows plus effects with a non-zero category. It is added up as
    /// float, truncated to int, and slot 0 stays 0.
    /// </summary>
    public static int[] GetCellHP(){
        PuzzleCell[] cells = GetController().result_PuzzleStart.response.puzzle_cell;
        float[] ret = new float[celltypecount + 1];

        for (int i = 1; i < ret.Length; i++)
        {
            foreach (PuzzleCell cell in cells) {
                if (cell.puzzle_cell_id == i) {
                    ret[i] += cell.life;
                }
            }
        }

        foreach (AvatarEffect x in GetAllAvatarEffects()){
            if (x.avatar_category_id != 0) {
                for (int i = 1; i < ret.Length; i++)
                {
                    PuzzleCell effect = x.GetCellEffect(i);
                    if (effect != null) {
                        ret[i] += effect.life;
                    }
                }
            }
        }

        int[] retInt = new int[ret.Length];
        for (int i = 1; i < ret.Length; i++)
        {
            retInt[i] = (int)ret[i];
        }
        return retInt;
    }

    public static float GetScoreBonusByTap(int tapcount){
        float ret = 1;
        foreach (AvatarEffect item in GetAllAvatarEffects()){
            if (item.chain_ratio_low == 0){
                
            }else{

            }
        }
        return ret;
    }
    /// <summary>
    /// Each of the 15 slots starts at 100, gets the bonus added from effects with a non-zero
    /// category, and is returned as a multiplier, so a bonus of 20 gives 1.2. Nothing is ever added
    /// to slot 0, so it ends at 1.
    /// </summary>
    public static float[] CellScoreBonus(){
        float[] ret = new float[]{100,100,100,100,100,100,100,100,100,100,100,100,100,100,100};
        foreach(AvatarEffect item in GetAllAvatarEffects()){
            if (item.avatar_category_id != 0) {
                for (int i = 1; i <= celltypecount; i++) {
                    PuzzleCell bonus = item.GetCellEffect(i);
                    if (bonus != null) {
                        ret[i] = ret[i] + bonus.bonus;
                    }
                }
            }
        }
        for (int i = 0; i < ret.Length; i++){
            ret[i] = ret[i] / 100.0f;
        }
        return ret;
    }

    /// <summary>
    /// Like CellScoreBonus, but every effect counts regardless of category, and only positive
    /// gaugeboost values are added.
    /// </summary>
    public static float[] GetSkillGaugeBonus(){
        float[] ret = new float[]{100,100,100,100,100,100,100,100,100,100,100,100,100, 100,100};

        foreach(AvatarEffect avatar in GetAllAvatarEffects()){
            for (int i = 1; i <= celltypecount; i++) {
                PuzzleCell bonus = avatar.GetCellEffect(i);
                if (bonus != null) {
                    if (0 < bonus.gaugeboost){
                        ret[i] = ret[i] + bonus.gaugeboost;
                    }
                }
            }
        }

        for (int i = 0; i < ret.Length; i++)
        {
            ret[i] = ret[i] / 100.0f;
        }
        return ret;
    }

    /// <summary>
    /// Product of custom1 over active boost skills whose custom1 is positive, starting at 1. Two
    /// skills at 1.5 and 2 give 3.
    /// </summary>
    public static float GetSkillTapBoostBonusValue(){
        float ret = 1f;
        foreach(AvatarEffect item in GetAllAvatarEffects()){
            if (item.active != null && !String.IsNullOrEmpty(item.active.code) && item.active.code.Split('_')[1] == "boost" && item.active.skill.isActive) {
                if (0 < float.Parse(item.active.custom1)){
                    ret = ret * float.Parse(item.active.custom1);
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Same as the method above but uses custom2, which must be integer text because it is parsed
    /// with int.Parse.
    /// </summary>
    public static float GetSkillTapBoostTapCostValue(){
        float ret = 1f;
        foreach(AvatarEffect item in GetAllAvatarEffects()){
            if (item.active != null && !String.IsNullOrEmpty(item.active.code) && item.active.code.Split('_')[1] == "boost" && item.active.skill.isActive) {
                if (0 < int.Parse(item.active.custom2)){
                    ret = ret * int.Parse(item.active.custom2);
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns 5 for any chain value.
    /// </summary>
    public static float GetChainTime(int currentChain){
        return 5.0f;
    }

    /// <summary>
    /// Order is the stage puzzle, the support item, then the avatars in response order. The list is
    /// rebuilt on every call, so changes made to it are not kept.
    /// </summary>
    public static List<AvatarEffect> GetAllAvatarEffects(){
        List<AvatarEffect> list = new List<AvatarEffect>();
        AvatarEffect stagePuzzle = GetController().result_PuzzleStart.response.puzzle;
        list.Add(stagePuzzle);

        
        list.Add(supportItem);
        for (int i=0;i<GetController().result_PuzzleStart.response.avatar.Length;i++){
            list.Add( GetController().result_PuzzleStart.response.avatar[i]);
        }
        return list;
    }

    /// <summary>
    /// Posts the stage id, the mission id, five deck avatar ids plus the friend's avatar, and six
    /// support flags. UserAvatarIDs needs at least five entries and supportItemsFlag needs at least
    /// six. The parsed result, or null when GetData yields null, is stored in result_PuzzleStart
    /// and yielded last, so a caller can read it from Current.
    /// </summary>
    public IEnumerator IGetPuzzleStart(List<string> UserAvatarIDs, List<int> supportItemsFlag, UnityEngine.Events.UnityAction retryAction)
    {
        string url = "puzzle_start.php";
        WWWForm form = new WWWForm();
        Dictionary<string, string> postForm = new Dictionary<string, string>();
        postForm.Add("d", APIManager.GetDeviceID());
        postForm.Add("id", "" + PuzzleDataController.puzzleID);
        postForm.Add("puzzle_mission_id", "" + picked_puzzle_mission_id);
        postForm.Add("user_avatar_id_1", UserAvatarIDs[0]);
        postForm.Add("user_avatar_id_2", UserAvatarIDs[1]);
        postForm.Add("user_avatar_id_3", UserAvatarIDs[2]);
        postForm.Add("user_avatar_id_4", UserAvatarIDs[3]);
        postForm.Add("user_avatar_id_5", UserAvatarIDs[4]);
        postForm.Add("user_avatar_id_6", "" + friend.user_avatar_id);
        postForm.Add("support_1", "" + supportItemsFlag[0]);
        postForm.Add("support_2", "" + supportItemsFlag[1]);
        postForm.Add("support_3", "" + supportItemsFlag[2]);
        postForm.Add("support_4", "" + supportItemsFlag[3]);
        postForm.Add("support_5", "" + supportItemsFlag[4]);
        postForm.Add("support_6", "" + supportItemsFlag[5]);

        
        IEnumerator ienu = APIManager.GetAPIManager().GetData(url, postForm, null, retryAction, null);
        // Runs GetData as a nested coroutine; once it finishes, its last yielded value, the
        // response text, is read from Current.
        yield return StartCoroutine(ienu);
        string res = (string)ienu.Current;
        if (res != null) {
            result_PuzzleStart = JsonUtility.FromJson<PuzzleDataController.PuzzleStartAPI>(res);
        }
        else
        {
            result_PuzzleStart = null;
        }
        yield return result_PuzzleStart;
    }

    /// <summary>
    /// Searches only the deck avatars, not the stage or support effects, and returns the first one
    /// with the category, or null.
    /// </summary>
    public static AvatarEffect GetAvatarEffect(int categoryID){
        foreach (AvatarEffect effect in GetController().result_PuzzleStart.response.avatar){
            if (effect.avatar_category_id == categoryID){
                return effect;
            }
        }
        return null;
    }

    /// <summary>
    /// Starts the end request without waiting for it. The request also uses this method as its
    /// retry action to resend the same arguments.
    /// </summary>
    public void GetPuzzleEnd(string session, int score, int boxcount, int skillcount, int maxchain, int[] deletecell, List<int> skillGauge){
        StartCoroutine(IGetPuzzleEnd(session, score, boxcount, skillcount, maxchain, deletecell, skillGauge));
    }

    /// <summary>
    /// deletecell is indexed by cell id and needs at least 13 entries, and skillGauge needs at
    /// least five.
    /// </summary>
    public IEnumerator IGetPuzzleEnd(string session, int score, int boxcount, int skillcount, int maxchain, int[] deletecell, List<int> skillGauge){
        string url = "puzzle_end.php";
        WWWForm form = new WWWForm();
        Dictionary<string, string> postForm = new Dictionary<string, string>();

        // Total destroyed cells over all slots, sent as the cell field.
        int count = 0;
        foreach (int cellcount in deletecell){
            count = count + cellcount;
        }

        postForm.Add("d", APIManager.GetDeviceID());
        postForm.Add("session", session);
        postForm.Add("score", "" + score);
        postForm.Add("treasure", "" + boxcount);
        postForm.Add("skill", "" + skillcount);
        postForm.Add("chain", "" + maxchain);
        postForm.Add("cell", "" + count);
        postForm.Add("cell_1", "" + deletecell[1]);
        postForm.Add("cell_2", "" + deletecell[2]);
        postForm.Add("cell_3", "" + deletecell[3]);
        postForm.Add("cell_4", "" + deletecell[4]);
        postForm.Add("cell_5", "" + deletecell[5]);
        postForm.Add("cell_6", "" + deletecell[6]);
        postForm.Add("cell_7", "" + deletecell[7]);
        postForm.Add("cell_8", "" + deletecell[8]);
        postForm.Add("cell_9", "" + deletecell[9]);
        postForm.Add("cell_10","" + deletecell[10]);
        postForm.Add("cell_11","" + deletecell[11]);
        postForm.Add("cell_12","" + deletecell[12]);
        postForm.Add("skill_pt_1", "" + skillGauge[0]);
        postForm.Add("skill_pt_2", "" + skillGauge[1]);
        postForm.Add("skill_pt_3", "" + skillGauge[2]);
        postForm.Add("skill_pt_4", "" + skillGauge[3]);
        postForm.Add("skill_pt_5", "" + skillGauge[4]);

        UnityEngine.Events.UnityAction resendAction = ()=>{GetPuzzleEnd(session, score, boxcount, skillcount, maxchain, deletecell, skillGauge);};
        IEnumerator ienu = APIManager.GetAPIManager().GetData(url,postForm,null,resendAction,null);
        yield return StartCoroutine(ienu);
        string res = (string)ienu.Current;
        if (res != null){
            // A parse failure logs the exception, shows the JSON error modal and leaves
            // result_PuzzleEnd null.
            try{
                result_PuzzleEnd = JsonUtility.FromJson<PuzzleDataController.PuzzleEndAPI>(res);
            }catch(Exception ex){
                Debug.Log(""+ex);
                APIManager.ShowJsonErrorModal();
                result_PuzzleEnd = null;
            }
        }
        else
        {
            result_PuzzleEnd = null;
        }
        yield return result_PuzzleEnd;
    }

    /// <summary>
    /// Looks up the object named PuzzleDataController. If it is absent, the method instantiates the
    /// prefab from Resources and renames it, so later lookups find it instead of missing it under
    /// Unity's "(Clone)" name.
    /// </summary>
    public static PuzzleDataController GetController(){
        if (GameObject.Find("PuzzleDataController") == null)
        {
            GameObject instace = GameObject.Instantiate(Resources.Load<GameObject>("Common/Prefabs/Manager/PuzzleDataController"));
            PuzzleDataController controller = instace.GetComponent<PuzzleDataController>();
            controller.name = "PuzzleDataController";
            return controller;
        }
        else{
            return GameObject.Find("PuzzleDataController").GetComponent<PuzzleDataController>();
        }
    }
}
