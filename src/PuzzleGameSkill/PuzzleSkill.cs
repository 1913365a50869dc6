/*
 * Holds one avatar's active puzzle skill. Initialize reads the gauge values from the avatar effect
 * and splits the skill code at underscores: the prefix picks a count, time or once skill, and the
 * suffix becomes the stored code. StartSkill copies the configured limits into the remaining
 * counters and marks the skill active. ClickedCell and UpdateSkill then spend those counters, and
 * both finish in CheckEnd, which clears isActive once the counter for the current type runs out.
 * Time only runs down while the game is active and no skill staging is playing. ToString builds a
 * multi-line debug summary using Unity rich-text color tags.
 */
using System.Security;
using TenCountCommon;
using UnityEngine;
using System;
using Norvivel.ObjectPack;



namespace PuzzleGameSkill
{
    public class PuzzleSkill
    {

        /// <summary>
        /// A count skill ends after a number of taps, a time skill after a number of seconds, and a
        /// once skill at the first CheckEnd after it starts.
        /// </summary>
        public enum skillType { time, count, once }

        public PuzzleSkill.skillType type { set; get; } //once=特殊スキル
        public float skillGauge { set; get; } = 0f;
        public float skillGaugeMax { set; get; } = 10f;
        public float gaugeChargeMagnification = 100f; //アバターの強化度(+0~+100％)
        public PuzzleGameController gamectrl;
        private bool isSetPath;
        public string code; //スキルのタイプ、例：time=ti_fever, count=ta_super, once=on_justone

        public bool isActive;
        public int effectTapCount; //数回タップすれば効果が終了する。値はjsonで読み込む
        public float effectTime; //秒数が経過すれば効果が終了する。値はjsonで読み込む

        public int remainEffectTapCount; //スキル発動中の値
        public float remainEffectTime;
        public PuzzleDataController.AvatarEffect effect;
        public PuzzleDataController.ActiveSkill skill;

        public virtual void Initialize(PuzzleDataController.AvatarEffect effect, PuzzleDataController.ActiveSkill skill)
        {
            // GameObject.Find runs on every Initialize call and needs an active object named
            // PuzzleGameController in the scene; if none is found, the GetComponent call on its
            // result throws a NullReferenceException.
            gamectrl = GameObject.Find("PuzzleGameController").GetComponent<PuzzleGameController>();

            // Keeps only the part after the first underscore, so "ti_fever" gives code "fever". A
            // code with no underscore throws IndexOutOfRangeException here, before effect and
            // skill are stored.
            code = skill.code.Split('_')[1];
            this.effect = effect;
            this.skill = skill;

            //スキルゲージの処理
            skillGauge = effect.skill_pt;
            skillGaugeMax = effect.skill_pt_required;

            //スキル発動条件の処理
            switch (skill.code.Split('_')[0])
            {
                case "ta":
                    type = PuzzleSkill.skillType.count;
                    // The cast truncates toward zero, so a value of 3.7 gives 3 taps.
                    effectTapCount = (int)skill.value;
                    break;
                case "ti":
                    type = PuzzleSkill.skillType.time;
                    effectTime = skill.value;
                    break;
                case "on":
                    type = PuzzleSkill.skillType.once;
                    break;
                // On a fresh instance an unknown prefix leaves type at its default, time (the
                // first enum member), with effectTime still 0, so that skill ends at the first
                // CheckEnd after StartSkill.
                default:
                    Debug.LogWarning("Unknown Skill type.");
                    break;
            }
            Debug.Log("Skill: " + this.ToString());
        }

        public virtual void StartSkill()
        {
            // Resetting both counters lets the skill be started again after it has ended. CheckEnd
            // reads only the counter that matches type, so the other copied value is ignored.
            remainEffectTapCount = effectTapCount;
            remainEffectTime = effectTime;
            isActive = true;
            Debug.Log("<color=red>StartSkill: </color> " + this.ToString() + "\nattributeID = " + effect.avatar_attribute_id
            + "\ncategoryID = " + effect.avatar_category_id
            + "\nrankID = " + effect.avatar_rank_id + "\n");
            gamectrl.UpdateUIs();
        }

        public void ClickedCell()
        {
            // Decrements whatever the type and whether or not the skill is active; CheckEnd only
            // acts on this counter for an active count skill.
            remainEffectTapCount--;
            CheckEnd();
        }
        public void UpdateSkill()
        {
            //発動条件の更新
            if (type == PuzzleSkill.skillType.time && gamectrl.isGameActive && isActive && !PuzzleGameStagingController.isSkillStaging)
            {
                // Time.deltaTime is the number of seconds since the last frame, so calling this
                // once per frame counts down in real seconds. With effectTime 5, the skill ends on
                // the frame where the elapsed total reaches 5.
                remainEffectTime -= Time.deltaTime;
            }
            CheckEnd();
        }
        public void CheckEnd()
        {
            //終了条件のチェック
            if (isActive)
            {
                // Each check only clears isActive. Counters may go below zero here and are reset
                // by the next StartSkill.
                if (type == PuzzleSkill.skillType.time && remainEffectTime <= 0)
                {
                    isActive = false;
                }
                if (type == PuzzleSkill.skillType.count && remainEffectTapCount <= 0)
                {
                    isActive = false;
                }
                if (type == PuzzleSkill.skillType.once)
                {
                    isActive = false;
                }
            }
        }
        /// <summary>
        /// Placeholders in the description are replaced with colored values, so "{value}" with a
        /// value of 2 becomes "&lt;color=red&gt;2&lt;/color&gt;".
        /// </summary>
        public override string ToString()
        {
            string str = "category=" + effect.avatar_category_id + ", isActive=" + isActive + ", code=" + code + ", id=" + skill.id + ", name=" + skill.name + "\n";
            str += "Gauge=" + skillGauge + "/" + skillGaugeMax + ", Magni= +" + gaugeChargeMagnification + "%, ";
            switch (type)
            {
                case skillType.count:
                    str += "effectTapCount=" + remainEffectTapCount + "/" + effectTapCount;
                    break;
                case skillType.time:
                    str += "effectTime=" + remainEffectTime + "/" + effectTime;
                    break;
                case skillType.once:
                    str += "Once";
                    break;
            }
            str += "\n";
            str += "value=" + skill.value + ", custom1=" + skill.custom1 + ", custom2=" + skill.custom2 + ", custom3=" + skill.custom3 + "\n";
            str += skill.description
            .Replace("{value}", "<color=red>" + skill.value + "</color>")
            .Replace("{custom1}", "<color=blue>" + skill.custom1 + "</color>")
            .Replace("{custom2}", "<color=green>" + skill.custom2 + "</color>")
            .Replace("{custom3}", "<color=purple>" + skill.custom3 + "</color>") + "\n";
            str += "\n";
            return str;
        }

    }

}
