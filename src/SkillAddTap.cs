using UnityEngine;

// スタンプ増加スキル
public class SkillAddTap : PuzzleGameSkill.PuzzleSkill
{
	/// <summary>
	/// スキル情報を初期化します。
	/// </summary>
	/// <param name="effect"></param>
	/// <param name="skill"></param>
	public override void Initialize(PuzzleDataController.AvatarEffect effect, PuzzleDataController.ActiveSkill skill)
	{
		base.Initialize(effect, skill);
	}

	/// <summary>
	/// スキルを開始します。
	/// </summary>
	public override void StartSkill()
	{
		Debug.Log(skill.value);
		// The stamp count is raised before base.StartSkill so the UI pop text afterwards shows a
		// total that already includes the bonus; the value is truncated to int.
		PuzzleGameController.remainTapCount += (int)skill.value;
		//ゲージ増加
		base.StartSkill();
		//UI反映
		gamectrl.AddTapPopText((int)skill.value);
	}
}
