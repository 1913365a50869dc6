/*
 * Removes cells as an active skill. deleterand takes value random cells; any other code takes the
 * line given by custom1 and custom2 and adds value to the gauge charge magnification. The cells,
 * picked with exclusion list 7, are scored and then passed to DeleteSkill with the avatar's
 * attribute id.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillDelete : PuzzleGameSkill.PuzzleSkill
{
	public int attribute_id;

	public override void Initialize(PuzzleDataController.AvatarEffect effect, PuzzleDataController.ActiveSkill skill)
	{
		base.Initialize(effect, skill);

		if (code != "deleterand")
		{
			gaugeChargeMagnification += skill.value;
		}
		attribute_id = effect.avatar_attribute_id;
	}
	public override void StartSkill()
	{
		if (code == "deleterand")
		{
			DeleteRand((int)skill.value);
		}
		else
		{
			DeleteLine(skill.custom1, skill.custom2);
		}

		base.StartSkill();
	}

	//セルからランダムに破棄数を決めて置き換え
	private void DeleteRand(int count)
	{
		List<CellController> cellControllers = gamectrl.GetCellControllersRandom(count, new List<int> { 7 });
		gamectrl.AddScore(null, cellControllers, 0);
		gamectrl.DeleteSkill(cellControllers, attribute_id);
	}

	//セルを行、列指定して置き換え
	private void DeleteLine(string col,string row)
	{
		// custom1 arrives as col and is passed as the second argument.
		List<CellController> cellControllers = gamectrl.GetCellControllersLine(row, col, new List<int> { 7 });
		gamectrl.AddScore(null, cellControllers, 0);
		gamectrl.DeleteSkill(cellControllers, attribute_id);
	}
}
