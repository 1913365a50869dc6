/*
 * Changes the attribute of a set of board cells as an active skill. Initialize reads the count,
 * the target attribute and the row and column strings from the skill's value and custom fields,
 * depending on its code. StartSkill picks cells either at random or by line, passing the exclusion
 * list 7 and 8. It plays the change effect, and in the effect's callback applies the new attribute
 * and updates the board.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillChange : PuzzleGameSkill.PuzzleSkill
{
	//ランダム変換枚数
	private int count;
	//属性ID
	private int attribute_id;
	//行
	private string rows;
	//列
	private string cols;

	public override void Initialize(PuzzleDataController.AvatarEffect effect, PuzzleDataController.ActiveSkill skill)
	{
		base.Initialize(effect, skill);

		switch (code)
		{
			case "changerand":
				count = (int)skill.value;
				break;
			case "changerandAt":
				count = (int)skill.value;
				// int.Parse throws FormatException if custom1 is not an integer string.
				attribute_id = int.Parse(skill.custom1);
				break;
			case "changelineAt":
				gaugeChargeMagnification += skill.value;
				attribute_id = int.Parse(skill.custom1);
				cols = skill.custom2;
				rows = skill.custom3;
				break;
			case "changelineRaAt":
				gaugeChargeMagnification += skill.value;
				cols = skill.custom1;
				rows = skill.custom2;
				break;
			default:
				Debug.LogWarning("Unknown Skill code: " + skill.code);
				break;
		}
	}
	public override void StartSkill()
	{
		List<CellController> cells = new List<CellController>();
		switch (code)
		{
			case "changerand"://ランダム変換スキル（ハート以外へランダム変換）
				cells = gamectrl.GetCellControllersRandom(count,new List<int>{ 7, 8 });
				// The attribute is drawn once before the callback, so every selected cell gets the
				// same attribute.
				attribute_id = GetRandomAttributeId();
				break;
			case "changerandAt":
				cells = gamectrl.GetCellControllersRandom(count, new List<int>{ 7, 8 });
				break;
			case "changelineAt":
				cells = gamectrl.GetCellControllersLine(rows, cols, new List<int> { 7, 8 });
				break;
			case "changelineRaAt":
				cells = gamectrl.GetCellControllersLine(rows, cols, new List<int> { 7, 8 });
				attribute_id = GetRandomAttributeId();
				break;
			// An unknown code leaves cells empty, so the effect and the callback run over no
			// cells.
			default:
				Debug.LogWarning("Unknown Skill code: " + skill.code);
				break;
		}

		Debug.Log("Before");
		foreach (CellController cell in cells)
		{
			Debug.Log(cell.attribute_id);
		}

		//トップレイヤーで演出を行い、演出を見せ終わってから処理する。
		gamectrl.ChangeEffect(cells, new UnityEngine.Events.UnityAction( ()=>
		{
			foreach(CellController cell in cells)
			{
				cell.ChangeCellAttribute(attribute_id);
			}
			gamectrl.UpdateCells();
		}));
		// Called as soon as ChangeEffect returns, without waiting for its callback.
		base.StartSkill();
	}

	//ランダムでセルの属性を決定
	private int GetRandomAttributeId()
	{
		int typecount = PuzzleDataController.GetCellVariety();
		// The int overload of Random.Range excludes the max, so with a variety of 6 this returns 1
		// to 6.
		return Random.Range(1, typecount + 1);
	}
}
