/*
 * Adds the skill value to the gauge charge magnification at setup; when fired, it shuffles with a
 * count equal to the board's total cell count.
 */
using UnityEngine;

public class SkillShuffle : PuzzleGameSkill.PuzzleSkill
{
	public override void Initialize(PuzzleDataController.AvatarEffect effect, PuzzleDataController.ActiveSkill skill)
	{
		base.Initialize(effect, skill);
		gaugeChargeMagnification += skill.value;
	}
	public override void StartSkill()
	{
		gamectrl.ShuffleCells(gamectrl.maxrow * gamectrl.maxcol, 10); // value回を常時シャッフルに訂正, 10はマジックナンバー
	}
}
