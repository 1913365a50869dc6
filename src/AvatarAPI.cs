/*
 * Requests avatar data from the game server and does calculations on the data it returns. The
 * nested [Serializable] classes mirror the JSON replies, which JsonUtility parses by field name,
 * so renaming a field breaks parsing. IGetAvatarDeck fetches the deck snapshot and links each
 * UserAvatar to its Avatar. The lookup and calculation methods then take that snapshot
 * (ResponseAvatarDeckAPI) as input. Sell, grow, evolution and lock requests post ids as form
 * fields and pass the returned me block to HeaderController.UpdateValues; the first three keep
 * their parsed reply in static fields. GetAPI returns the AvatarAPI component on the APIManager's
 * object, adding one if it is missing.
 */
using Modal;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AvatarAPI : MonoBehaviour
{
	[Serializable]
	public class AvatarDeckAPI : APIManager.ResponseBase
	{
		public ResponseAvatarDeckAPI response;
	}

	/// <summary>
	/// Reply body of avatar_deck.php, parsed as the response member of AvatarDeckAPI. The lookups
	/// and calculations below are given this object rather than reading result_AvatarDeck
	/// themselves.
	/// </summary>
	[Serializable]
	public class ResponseAvatarDeckAPI
	{
		public APIManager.Me me;

		public Avatar[] avatar;

		public UserAvatar[] user_avatar;

		public UserDeck[] user_deck;

		public AvatarLayer[] avatar_layer;

		public AvatarRank[] avatar_rank;

		public AvatarSkill[] avatar_skill;

		public AvatarCurve[] avatar_curve;

		public AvatarCurveParam[] avatar_curve_param;

		public string avatar_bg;
	}

	/// <summary>
	/// Master data for one avatar kind, matched to UserAvatar.avatar_id by id. Skill slots 1 to 5
	/// each group four fields: skill id, min and max param, and curve id. GetSkillDatas treats a
	/// skill id or curve id of 0 as an empty slot.
	/// </summary>
	[Serializable]
	public class Avatar
	{
		public int id;

		public string name;

		public int avatar_type_id;

		public int avatar_attribute_id;

		public int avatar_category_id;

		public int avatar_rank_id;

		public int avatar_gacha_type_id;

		public int max_level_flag;

		public int max_level;

		public int avatar_id_evolution;

		public string max_evolution;

		public int evolution_heart;

		public string current_evolution;

		public int avatar_series_id;

		public string description;

		public int file_id_icon;

		public int file_id_card;

		public int avatar_skill_id_1;

		public float avatar_skill_min_param_1;

		public float avatar_skill_max_param_1;

		public int avatar_curve_id_1;

		public int avatar_skill_id_2;

		public float avatar_skill_min_param_2;

		public float avatar_skill_max_param_2;

		public int avatar_curve_id_2;

		public int avatar_skill_id_3;

		public float avatar_skill_min_param_3;

		public float avatar_skill_max_param_3;

		public int avatar_curve_id_3;

		public int avatar_skill_id_4;

		public float avatar_skill_min_param_4;

		public float avatar_skill_max_param_4;

		public int avatar_curve_id_4;

		public int avatar_skill_id_5;

		public float avatar_skill_min_param_5;

		public float avatar_skill_max_param_5;

		public int avatar_curve_id_5;

		public string created;

		public string updated;

		public AvatarImage[] image;

		public Evolution[] evolution;

		/// <summary>
		/// Excluded from serialization, so JsonUtility never fills it.
		/// </summary>
		[NonSerialized]
		public Sprite sprite;

		public Texture2D iconTexture;

		public Texture2D stillTexture;

		public AvatarSkill[] avatarSkill;

		public bool IsRareNormal()
		{
			return avatar_rank_id == 1 || avatar_rank_id == 2;
		}

		public bool IsRareRare()
		{
			return avatar_rank_id == 3 || avatar_rank_id == 4;
		}

		public bool IsRareSR()
		{
			return avatar_rank_id == 5 || avatar_rank_id == 6;
		}

		public bool IsRareSSR()
		{
			return avatar_rank_id == 7 || avatar_rank_id == 8;
		}

		/// <summary>
		/// C# integer division truncates toward zero, so avatar_rank_id 0 gives (0 - 1) / 2 = 0 and
		/// stays 0. An id of 9 gives 4, which is then clamped to 0.
		/// </summary>
		public int GetRareRank0To3()
		{
			int rank = (avatar_rank_id - 1) / 2;
			// Each rank pair is one tier: 1-2 gives 0, 3-4 gives 1, 5-6 gives 2, 7-8 gives 3. Any
			// result outside 0..3 is clamped to 0.
			if (0 > rank || 4 <= rank)
			{
				rank = 0;
			}
			return rank;
		}

		/// <summary>
		/// Dumps most fields for logging. The separator after id is a full-width space.
		/// file_id_card, image and evolution are left out.
		/// </summary>
		public override string ToString()
		{
			string text = "";
			text = text + "id: " + id + "　";
			text = text + "name: " + name + "\n";
			text = text + "avatar_type_id: " + avatar_type_id + "\n";
			text = text + "avatar_attribute_id: " + avatar_attribute_id + "\n";
			text = text + "avatar_category_id: " + avatar_category_id + "\n";
			text = text + "avatar_rank_id: " + avatar_rank_id + "\n";
			text = text + "avatar_gacha_type_id: " + avatar_gacha_type_id + "\n";
			text = text + "max_level_flag: " + max_level_flag + "\n";
			text = text + "max_level: " + max_level + "\n";
			text = text + "avatar_id_evolution: " + avatar_id_evolution + "\n";
			text = text + "max_evolution: " + max_evolution + "\n";
			text = text + "evolution_heart: " + evolution_heart + "\n";
			text = text + "current_evolution: " + current_evolution + "\n";
			text = text + "avatar_series_id: " + avatar_series_id + "\n";
			text = text + "description: " + description + "\n";
			text = text + "file_id_icon: " + file_id_icon + "\n";
			text = text + "avatar_skill_id_1: " + avatar_skill_id_1 + "\n";
			text = text + "avatar_skill_min_param_1: " + avatar_skill_min_param_1 + "\n";
			text = text + "avatar_skill_max_param_1: " + avatar_skill_max_param_1 + "\n";
			text = text + "avatar_curve_id_1: " + avatar_curve_id_1 + "\n";
			text = text + "avatar_skill_id_2: " + avatar_skill_id_2 + "\n";
			text = text + "avatar_skill_min_param_2: " + avatar_skill_min_param_2 + "\n";
			text = text + "avatar_skill_max_param_2: " + avatar_skill_max_param_2 + "\n";
			text = text + "avatar_curve_id_2: " + avatar_curve_id_2 + "\n";
			text = text + "avatar_skill_id_3: " + avatar_skill_id_3 + "\n";
			text = text + "avatar_skill_min_param_3: " + avatar_skill_min_param_3 + "\n";
			text = text + "avatar_skill_max_param_3: " + avatar_skill_max_param_3 + "\n";
			text = text + "avatar_curve_id_3: " + avatar_curve_id_3 + "\n";
			text = text + "avatar_skill_id_4: " + avatar_skill_id_4 + "\n";
			text = text + "avatar_skill_min_param_4: " + avatar_skill_min_param_4 + "\n";
			text = text + "avatar_skill_max_param_4: " + avatar_skill_max_param_4 + "\n";
			text = text + "avatar_curve_id_4: " + avatar_curve_id_4 + "\n";
			text = text + "avatar_skill_id_5: " + avatar_skill_id_5 + "\n";
			text = text + "avatar_skill_min_param_5: " + avatar_skill_min_param_5 + "\n";
			text = text + "avatar_skill_max_param_5: " + avatar_skill_max_param_5 + "\n";
			text = text + "avatar_curve_id_5: " + avatar_curve_id_5 + "\n";
			text = text + "created: " + created + "\n";
			return text + "updated: " + updated + "\n";
		}

		/// <summary>
		/// Builds one AvatarSkill for each filled slot whose skill and curve both exist in result.
		/// Each value is interpolated from min to max by the curve's y at the avatar's level
		/// progress. The returned objects are the same instances held in result.avatar_skill, so
		/// value and format are written onto them, and a later call that uses the same skill id
		/// overwrites them.
		/// </summary>
		public List<AvatarSkill> GetSkillDatas(int level, ResponseAvatarDeckAPI result)
		{
			// A level of zero or less is treated as level 1, so progress never starts below
			// 1/max_level.
			if (level <= 0)
			{
				level = 1;
			}
			// These four parallel lists let slot i be read by index; they must stay in the same
			// slot order.
			List<int> skillIds = new List<int>
			{
				avatar_skill_id_1,
				avatar_skill_id_2,
				avatar_skill_id_3,
				avatar_skill_id_4,
				avatar_skill_id_5
			};
			List<int> curveIds = new List<int>
			{
				avatar_curve_id_1,
				avatar_curve_id_2,
				avatar_curve_id_3,
				avatar_curve_id_4,
				avatar_curve_id_5
			};
			List<float> minParams = new List<float>
			{
				avatar_skill_min_param_1,
				avatar_skill_min_param_2,
				avatar_skill_min_param_3,
				avatar_skill_min_param_4,
				avatar_skill_min_param_5
			};
			List<float> maxParams = new List<float>
			{
				avatar_skill_max_param_1,
				avatar_skill_max_param_2,
				avatar_skill_max_param_3,
				avatar_skill_max_param_4,
				avatar_skill_max_param_5
			};
			List<AvatarSkill> skills = new List<AvatarSkill>();
			for (int i = 0; i < skillIds.Count; i++)
			{
				int skillId = skillIds[i];
				int curveId = curveIds[i];
				// A skill id or curve id of 0 marks an empty slot, so the slot is skipped without
				// logging.
				if (skillId == 0 || curveId == 0)
				{
					continue;
				}
				AvatarSkill avatarSkillByID = AvatarAPI.GetAPI().GetAvatarSkillByID(skillId, result);
				AvatarCurve avatarCurveByID = AvatarAPI.GetAPI().GetAvatarCurveByID(curveId, result);
				if (avatarSkillByID == null || avatarCurveByID == null)
				{
					continue;
				}
				// Example: level 10 of max_level 40 gives 0.25. Level 1 of 30 gives 0.0333,
				// rounded to 0.03. The two-decimal rounding is what lets GetAvatarCurveParam find
				// a row by its x value.
				float progress = (float)level / max_level;
				progress = (float)Math.Round(progress, 2, MidpointRounding.AwayFromZero);
				AvatarCurveParam avatarCurveParam = AvatarAPI.GetAPI().GetAvatarCurveParam(avatarCurveByID.id, progress, result);
				float value;
				if (avatarCurveParam != null)
				{
					// Example: min 10, max 50, curve y 0.5 gives 10 + 40 * 0.5 = 30.
					value = minParams[i] + (maxParams[i] - minParams[i]) * avatarCurveParam.y;
				}
				else
				{
					Debug.LogError("unknown x, x = " + progress.ToString() + ", curveID = " + avatarCurveByID.id);
					// -1 marks a missing curve row. The skill is still added to the list, so
					// callers see -1 rather than a dropped slot.
					value = -1f;
				}
				avatarSkillByID.value = value;
				// "N0" renders the value with no decimals and a group separator. GetSkillText uses
				// this format when it fills in {value}.
				avatarSkillByID.format = "N0";
				skills.Add(avatarSkillByID);
			}
			return skills;
		}
	}

	[Serializable]
	public class AvatarImage
	{
		public string file_id;

		public string avatar_layer_id;
	}

	[Serializable]
	public class Evolution
	{
		public int avatar_id_material;

		public int quantity;

		public int file_id_icon;

		public string name;
	}

	/// <summary>
	/// An avatar the player owns. id is the per-player instance id, and avatar_id points at the
	/// Avatar master row.
	/// </summary>
	[Serializable]
	public class UserAvatar
	{
		public int id;

		public int avatar_id;

		public int level;

		public int exp;

		public int skill_pt;

		public int lock_flag;

		public int equip_flag;

		/// <summary>
		/// Filled only by the linking loop in IGetAvatarDeck, and left null when no Avatar has a
		/// matching id.
		/// </summary>
		[NonSerialized]
		public Avatar avatar;

		public bool isDeleted;

		/// <summary>
		/// avatar must already be linked, since the last line calls avatar.ToString() and throws a
		/// NullReferenceException when it is null.
		/// </summary>
		public override string ToString()
		{
			string text = "";
			text = text + "id: " + id + "\n";
			text = text + "avatar_id: " + avatar_id + "\n";
			text = text + "level: " + level + "\n";
			text = text + "exp: " + exp + "\n";
			text = text + "skill_pt: " + skill_pt + "\n";
			text = text + "lock_flag: " + lock_flag + "\n";
			text = text + "equip_flag: " + equip_flag + "\n";
			text = text + "isDeleted: " + isDeleted.ToString() + "\n";
			return text + "avatar: " + avatar.ToString() + "\n";
		}
	}

	/// <summary>
	/// One saved deck with six slots that hold user avatar ids as strings. IGetAvatarDeckSave
	/// writes "0" into empty slots before sending.
	/// </summary>
	[Serializable]
	public class UserDeck
	{
		public int number;

		public string name;

		public string user_avatar_id_1;

		public string user_avatar_id_2;

		public string user_avatar_id_3;

		public string user_avatar_id_4;

		public string user_avatar_id_5;

		public string user_avatar_id_6;

		/// <summary>
		/// Slot n matches category id n, for ids 1 to 6. Any other id returns an empty string, not
		/// null.
		/// </summary>
		public string GetUserAvatarID(int categoryID)
		{
			switch (categoryID)
			{
			case 1:
				return user_avatar_id_1;
			case 2:
				return user_avatar_id_2;
			case 3:
				return user_avatar_id_3;
			case 4:
				return user_avatar_id_4;
			case 5:
				return user_avatar_id_5;
			case 6:
				return user_avatar_id_6;
			default:
				return "";
			}
		}

		public override string ToString()
		{
			return "number: " + number + "\nname: " + name + "\nuser_avatar_id_1: " + user_avatar_id_1 + "\nuser_avatar_id_2: " + user_avatar_id_2 + "\nuser_avatar_id_3: " + user_avatar_id_3 + "\nuser_avatar_id_4: " + user_avatar_id_4 + "\nuser_avatar_id_5: " + user_avatar_id_5 + "\nuser_avatar_id_6: " + user_avatar_id_6;
		}
	}

	[Serializable]
	public class AvatarLayer
	{
		public int id;

		public int avatar_category_id;

		public string name;

		public float x;

		public float y;

		public float width;

		public float height;

		public float z;

		public string created;

		public string updated;
	}

	[Serializable]
	public class AvatarRank
	{
		public int id;

		public string name;

		public int rare_flag;

		public float exp_curve_a;

		public float exp_curve_b;

		public float exp_curve_c;

		public int grow_base;

		public float grow_rate;

		public float grow_bonus;

		public float grow_heart_exp;

		public float grow_heart_level;

		public int sell_base;

		public float sell_rate;

		public float puzzle_bonus_a;

		public float puzzle_bonus_b;

		public string created;

		public string updated;
	}

	/// <summary>
	/// Skill master row. value and format are not part of the reply; GetSkillDatas fills them
	/// before GetSkillText is called.
	/// </summary>
	[Serializable]
	public class AvatarSkill
	{
		public int id;

		public string code;

		public int active_flag;

		public string name;

		public string description;

		public int custom1;

		public int custom2;

		public int custom3;

		public int skill_pt_required;

		public string created;

		public string updated;

		[NonSerialized]
		public float value;

		public string format;

		/// <summary>
		/// Builds rich text. A colored heading is labeled as a tap skill when active_flag is 1 and
		/// as a base skill otherwise. Every {value} placeholder in description is replaced by value
		/// in format, shown in orange. The required-point suffix is added only for active skills.
		/// </summary>
		public string GetSkillText()
		{
			return "<color=#60dada>" + ((active_flag == 1) ? "[タップスキル] " : "[ベーススキル] ") + name + "</color>\n" + description.Replace("{value}", "<color=orange>" + value.ToString(format) + "</color>") + ((active_flag == 1) ? (" (必要Pt " + skill_pt_required + ")") : "") + "\n\n";
		}
	}

	[Serializable]
	public class AvatarCurve
	{
		public int id;

		public string name;

		public string expr;

		public string created;

		public string updated;
	}

	/// <summary>
	/// One sample of a curve: for a given x (level progress), y is used as the interpolation factor
	/// between a skill's min and max param.
	/// </summary>
	[Serializable]
	public class AvatarCurveParam
	{
		public int id;

		public int avatar_curve_id;

		public float x;

		public float y;
	}

	[Serializable]
	public class AvatarSell : APIManager.ResponseBase
	{
		public ResponseAvatarSell response;
	}

	[Serializable]
	public class ResponseAvatarSell
	{
		public APIManager.Me me;

		public int heart;
	}

	[Serializable]
	public class AvatarGrow : APIManager.ResponseBase
	{
		public ResponseAvatarGrow response;
	}

	[Serializable]
	public class ResponseAvatarGrow
	{
		public APIManager.Me me;

		public int exp_before;

		public int level_before;

		public int exp_after;

		public int level_after;
	}

	[Serializable]
	public class AvatarEvolution : APIManager.ResponseBase
	{
		public ResponseAvatarEvolution response;
	}

	[Serializable]
	public class ResponseAvatarEvolution
	{
		public APIManager.Me me;

		public UserAvatarEvolution user_avatar_evolution;
	}

	/// <summary>
	/// Evolution reply that combines the evolved user avatar's own fields, its Avatar master fields
	/// and its rank-table fields in one flat object.
	/// </summary>
	[Serializable]
	public class UserAvatarEvolution
	{
		public int id;

		public int user_id;

		public int avatar_id;

		public int level;

		public int exp;

		public int skill_pt;

		public int lock_flag;

		public int avatar_type_id;

		public int avatar_attribute_id;

		public int avatar_category_id;

		public int avatar_rank_id;

		public int avatar_gacha_type_id;

		public int max_level_flag;

		public int max_level;

		public int avatar_id_evolution;

		public string max_evolution;

		public string current_evolution;

		public int evolution_heart;

		public int avatar_series_id;

		public string description;

		public int file_id_icon;

		public int file_id_icon_2;

		public int file_id_icon_3;

		public int file_id_card;

		public int file_id_cutin;

		public int avatar_skill_id_1;

		public float avatar_skill_min_param_1;

		public float avatar_skill_max_param_1;

		public int avatar_curve_id_1;

		public int avatar_skill_id_2;

		public float avatar_skill_min_param_2;

		public float avatar_skill_max_param_2;

		public int avatar_curve_id_2;

		public int avatar_skill_id_3;

		public float avatar_skill_min_param_3;

		public float avatar_skill_max_param_3;

		public int avatar_curve_id_3;

		public int avatar_skill_id_4;

		public float avatar_skill_min_param_4;

		public float avatar_skill_max_param_4;

		public int avatar_curve_id_4;

		public int avatar_skill_id_5;

		public float avatar_skill_min_param_5;

		public float avatar_skill_max_param_5;

		public int avatar_curve_id_5;

		public string created;

		public string updated;

		public string name;

		public float rare_flag;

		public float exp_curve_a;

		public float exp_curve_b;

		public float exp_curve_c;

		public int grow_base;

		public float grow_rate;

		public float grow_bonus;

		public float grow_heart_exp;

		public float grow_heart_level;

		public int sell_base;

		public float sell_rate;

		/// <summary>
		/// Copies the master fields into a new Avatar. image, evolution, textures and avatarSkill
		/// stay unset, and file_id_icon_2, file_id_icon_3, file_id_cutin and the rank-table fields
		/// are dropped.
		/// </summary>
		public Avatar GetAvatarData()
		{
			return new Avatar
			{
				id = id,
				name = name,
				avatar_type_id = avatar_type_id,
				avatar_attribute_id = avatar_attribute_id,
				avatar_category_id = avatar_category_id,
				avatar_rank_id = avatar_rank_id,
				avatar_gacha_type_id = avatar_gacha_type_id,
				max_level_flag = max_level_flag,
				max_level = max_level,
				avatar_id_evolution = avatar_id_evolution,
				max_evolution = max_evolution,
				evolution_heart = evolution_heart,
				current_evolution = current_evolution,
				avatar_series_id = avatar_series_id,
				description = description,
				file_id_icon = file_id_icon,
				file_id_card = file_id_card,
				avatar_skill_id_1 = avatar_skill_id_1,
				avatar_skill_min_param_1 = avatar_skill_min_param_1,
				avatar_skill_max_param_1 = avatar_skill_max_param_1,
				avatar_curve_id_1 = avatar_curve_id_1,
				avatar_skill_id_2 = avatar_skill_id_2,
				avatar_skill_min_param_2 = avatar_skill_min_param_2,
				avatar_skill_max_param_2 = avatar_skill_max_param_2,
				avatar_curve_id_2 = avatar_curve_id_2,
				avatar_skill_id_3 = avatar_skill_id_3,
				avatar_skill_min_param_3 = avatar_skill_min_param_3,
				avatar_skill_max_param_3 = avatar_skill_max_param_3,
				avatar_curve_id_3 = avatar_curve_id_3,
				avatar_skill_id_4 = avatar_skill_id_4,
				avatar_skill_min_param_4 = avatar_skill_min_param_4,
				avatar_skill_max_param_4 = avatar_skill_max_param_4,
				avatar_curve_id_4 = avatar_curve_id_4,
				avatar_skill_id_5 = avatar_skill_id_5,
				avatar_skill_min_param_5 = avatar_skill_min_param_5,
				avatar_skill_max_param_5 = avatar_skill_max_param_5,
				avatar_curve_id_5 = avatar_curve_id_5,
				created = created,
				updated = updated
			};
		}

		/// <summary>
		/// equip_flag is set to 0 and avatar is left null. Callers that need the link must set it
		/// themselves.
		/// </summary>
		public UserAvatar GetUserAvatarData()
		{
			return new UserAvatar
			{
				id = id,
				avatar_id = avatar_id,
				level = level,
				exp = exp,
				skill_pt = skill_pt,
				lock_flag = lock_flag,
				equip_flag = 0
			};
		}
	}

	/// <summary>
	/// Set by IGetAvatarDeck to the last parsed deck reply, or to null when the request or parsing
	/// failed.
	/// </summary>
	public AvatarDeckAPI result_AvatarDeck;

	/// <summary>
	/// These static fields are shared by every AvatarAPI instance. Each one holds the latest reply
	/// of its request, or null after a failure.
	/// </summary>
	public static AvatarSell result_avatarsell;

	public static AvatarGrow result_avatargrow;

	public static AvatarEvolution result_avatarevolution;

	/// <summary>
	/// Maps attribute ids 1 to 8 to fixed display labels, and returns "No data" for any other id.
	/// </summary>
	public static string GetAttributeName(int id)
	{
		switch (id)
		{
		case 1:
			return "黒瀬";
		case 2:
			return "城谷";
		case 3:
			return "不破";
		case 4:
			return "夏屋";
		case 5:
			return "社長";
		case 6:
			return "三上";
		case 7:
			return "爆弾";
		case 8:
			return "宝箱";
		default:
			return "No data";
		}
	}

	public void GetAvatarDeck()
	{
		StartCoroutine(IGetAvatarDeck());
	}

	/// <summary>
	/// Performs the deck fetch. The final yield returns result_AvatarDeck, so an outer coroutine
	/// that iterates this one can read it from Current.
	/// </summary>
	public IEnumerator IGetAvatarDeck()
	{
		IEnumerator coroutine = APIManager.GetAPIManager().GetData("avatar_deck.php", new Dictionary<string, string>
		{
			{
				"d",
				APIManager.GetDeviceID()
			}
		}, null, delegate
		{
			// The retry delegate given to GetData restarts the whole fetch through GetAvatarDeck
			// as a new coroutine, not inside this one.
			GetAvatarDeck();
		}, null);
		yield return StartCoroutine(coroutine);
		// Current holds the last value GetData yielded, which is cast to the JSON string. Null
		// here is treated as a failed request.
		if (coroutine.Current != null)
		{
			try
			{
				result_AvatarDeck = JsonUtility.FromJson<AvatarDeckAPI>((string)coroutine.Current);
				HeaderController.UpdateValues(result_AvatarDeck.response.me);
				// Links each UserAvatar to its Avatar by linear search, stopping at the first
				// match. This link is required by ToString, GetEXPOnEnhance, GetFPCostOfEnhance,
				// GetFPValueBySellAvatar and the UserAvatar overload of GetAvatarEXPBaseByLevel.
				foreach (UserAvatar userAvatar in result_AvatarDeck.response.user_avatar)
				{
					foreach (Avatar avatar in result_AvatarDeck.response.avatar)
					{
						if (avatar.id == userAvatar.avatar_id)
						{
							userAvatar.avatar = avatar;
							break;
						}
					}
				}
			}
			catch
			{
				// Any exception while parsing or linking, including a missing array in the reply,
				// shows the error modal and leaves no partial result.
				APIManager.ShowJsonErrorModal();
				result_AvatarDeck = null;
			}
		}
		else
		{
			result_AvatarDeck = null;
		}
		yield return result_AvatarDeck;
	}

	/// <summary>
	/// Callers share the component on the APIManager's object, so coroutines started through it run
	/// on that object.
	/// </summary>
	public static AvatarAPI GetAPI()
	{
		AvatarAPI avatarAPI = APIManager.GetAPIManager().GetComponent<AvatarAPI>();
		if (avatarAPI == null)
		{
			avatarAPI = APIManager.GetAPIManager().gameObject.AddComponent<AvatarAPI>();
		}
		return avatarAPI;
	}

	/// <summary>
	/// Ids are compared as strings: instance id 42 becomes "42". When several entries match, the
	/// loop keeps the last one. The first Avatar whose id equals that entry's avatar_id is
	/// returned, or null if either search fails.
	/// </summary>
	public AvatarAPI.Avatar GetAvatarByUserAvatarId(string user_avatar_id, AvatarAPI.UserAvatar[] userAvatars, AvatarAPI.Avatar[] avatars)
	{
		UserAvatar userAvatar = null;
		foreach (UserAvatar candidate in userAvatars)
		{
			if (candidate.id + "" == user_avatar_id)
			{
				userAvatar = candidate;
			}
		}
		if (userAvatar != null)
		{
			foreach (Avatar avatar in avatars)
			{
				if (userAvatar.avatar_id == avatar.id)
				{
					return avatar;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike GetAvatarByUserAvatarId, this returns the first matching entry.
	/// </summary>
	public AvatarAPI.UserAvatar GetUserAvatarByUserAvatarId(string user_avatar_id, AvatarAPI.UserAvatar[] userAvatars)
	{
		foreach (UserAvatar userAvatar in userAvatars)
		{
			if (userAvatar.id + "" == user_avatar_id)
			{
				return userAvatar;
			}
		}
		return null;
	}

	public static AvatarAPI.AvatarRank GetAvatarRank(int id, AvatarAPI.ResponseAvatarDeckAPI result)
	{
		foreach (AvatarAPI.AvatarRank avatarRank in result.avatar_rank)
		{
			if (avatarRank.id == id)
			{
				return avatarRank;
			}
		}
		return null;
	}

	public AvatarAPI.Avatar GetAvatarByAvatarID(int avatar_id, AvatarAPI.Avatar[] avatars)
	{
		foreach (AvatarAPI.Avatar avatar in avatars)
		{
			if (avatar.id == avatar_id)
			{
				return avatar;
			}
		}
		return null;
	}

	public AvatarAPI.AvatarSkill GetAvatarSkillByID(int id, AvatarAPI.ResponseAvatarDeckAPI result)
	{
		foreach (AvatarAPI.AvatarSkill avatarSkill in result.avatar_skill)
		{
			if (avatarSkill.id == id)
			{
				return avatarSkill;
			}
		}
		return null;
	}

	public AvatarAPI.AvatarCurve GetAvatarCurveByID(int id, AvatarAPI.ResponseAvatarDeckAPI result)
	{
		foreach (AvatarAPI.AvatarCurve avatarCurve in result.avatar_curve)
		{
			if (avatarCurve.id == id)
			{
				return avatarCurve;
			}
		}
		return null;
	}

	/// <summary>
	/// Finds the row of curve id whose x matches the given x. Both values are turned into text and
	/// right-padded with '0' to four characters. For example, 0.5 becomes "0.50" on both sides; 1
	/// becomes "1000" for both 1 and 1.0. The match therefore depends on x having already been
	/// rounded to two decimals.
	/// </summary>
	public AvatarAPI.AvatarCurveParam GetAvatarCurveParam(int id, float x, AvatarAPI.ResponseAvatarDeckAPI result)
	{
		foreach (AvatarAPI.AvatarCurveParam avatarCurveParam in result.avatar_curve_param)
		{
			if (avatarCurveParam.avatar_curve_id == id && x.ToString().PadRight(4, '0').Equals(avatarCurveParam.x.ToString().PadRight(4, '0')))
			{
				return avatarCurveParam;
			}
		}
		return null;
	}

	public void GetAvatarDeckSave(AvatarAPI.UserDeck[] decks, UnityAction onClose)
	{
		StartCoroutine(IGetAvatarDeckSave(decks, onClose));
	}

	/// <summary>
	/// Posts every deck as indexed form fields, such as user_deck[0][name]. The decks passed in are
	/// changed in place, because empty slot ids are replaced by "0". onClose goes only to the
	/// success modal, so it is not handed to anything when the status is not Success.
	/// </summary>
	public IEnumerator IGetAvatarDeckSave(AvatarAPI.UserDeck[] decks, UnityAction onClose)
	{
		string url = "avatar_deck_save.php";
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("d", APIManager.GetDeviceID());
		for (int i = 0; i < decks.Length; i++)
		{
			if (string.IsNullOrEmpty(decks[i].user_avatar_id_1))
			{
				decks[i].user_avatar_id_1 = "0";
			}
			if (string.IsNullOrEmpty(decks[i].user_avatar_id_2))
			{
				decks[i].user_avatar_id_2 = "0";
			}
			if (string.IsNullOrEmpty(decks[i].user_avatar_id_3))
			{
				decks[i].user_avatar_id_3 = "0";
			}
			if (string.IsNullOrEmpty(decks[i].user_avatar_id_4))
			{
				decks[i].user_avatar_id_4 = "0";
			}
			if (string.IsNullOrEmpty(decks[i].user_avatar_id_5))
			{
				decks[i].user_avatar_id_5 = "0";
			}
			if (string.IsNullOrEmpty(decks[i].user_avatar_id_6))
			{
				decks[i].user_avatar_id_6 = "0";
			}
			dictionary.Add("user_deck[" + i + "][name]", decks[i].name);
			dictionary.Add("user_deck[" + i + "][user_avatar_id_1]", decks[i].user_avatar_id_1);
			dictionary.Add("user_deck[" + i + "][user_avatar_id_2]", decks[i].user_avatar_id_2);
			dictionary.Add("user_deck[" + i + "][user_avatar_id_3]", decks[i].user_avatar_id_3);
			dictionary.Add("user_deck[" + i + "][user_avatar_id_4]", decks[i].user_avatar_id_4);
			dictionary.Add("user_deck[" + i + "][user_avatar_id_5]", decks[i].user_avatar_id_5);
			dictionary.Add("user_deck[" + i + "][user_avatar_id_6]", decks[i].user_avatar_id_6);
		}
		IEnumerator coroutine = APIManager.GetAPIManager().GetData(url, dictionary, null, delegate
		{
			// The retry restarts with the same decks array, whose empty slots were already set to
			// "0".
			GetAvatarDeckSave(decks, onClose);
		}, null);
		yield return StartCoroutine(coroutine);
		if (coroutine.Current != null)
		{
			APIManager.ResponseBase responseBase = JsonUtility.FromJson<APIManager.ResponseBase>((string)coroutine.Current);
			if (responseBase.status == (int)APIResponseStatus.Success)
			{
				(UnityEngine.Object.Instantiate(Resources.Load("Common/Prefabs/Modal/Y02a")) as GameObject).GetComponent<ModalController>().Initialize("スキルセットを保存しました。", null, onClose);
			}
		}
	}

	/// <summary>
	/// Posts the ids as ids[0], ids[1] and so on. The parsed reply is stored in result_avatarsell
	/// and also yielded last, so an outer coroutine can read it from Current.
	/// </summary>
	public IEnumerator IAvatarSell(List<int> ids, UnityAction retryAction)
	{
		string url = "avatar_sell.php";
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("d", APIManager.GetDeviceID());
		for (int i = 0; i < ids.Count; i++)
		{
			dictionary.Add("ids[" + i + "]", ids[i] + "");
		}
		IEnumerator col = APIManager.GetAPIManager().GetData(url, dictionary, null, delegate
		{
			// retryAction is called as given, so the caller decides how to rerun the request.
			retryAction();
		}, null);
		yield return StartCoroutine(col);
		if (col.Current != null)
		{
			try
			{
				result_avatarsell = JsonUtility.FromJson<AvatarSell>((string)col.Current);
				Debug.Log(result_avatarsell.response.heart);
				HeaderController.UpdateValues(result_avatarsell.response.me);
			}
			catch
			{
				APIManager.ShowJsonErrorModal();
				result_avatarsell = null;
			}
		}
		else
		{
			result_avatarsell = null;
		}
		yield return result_avatarsell;
	}

	/// <summary>
	/// Same request flow as IAvatarSell, against avatar_grow.php. The reply holds level and exp
	/// before and after, stored in result_avatargrow.
	/// </summary>
	public IEnumerator IAvatarGrow(List<int> ids, UnityAction retryAction)
	{
		string url = "avatar_grow.php";
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("d", APIManager.GetDeviceID());
		for (int i = 0; i < ids.Count; i++)
		{
			dictionary.Add("ids[" + i + "]", ids[i] + "");
		}
		IEnumerator col = APIManager.GetAPIManager().GetData(url, dictionary, null, delegate
		{
			retryAction();
		}, null);
		yield return StartCoroutine(col);
		if (col.Current != null)
		{
			try
			{
				result_avatargrow = JsonUtility.FromJson<AvatarGrow>((string)col.Current);
				HeaderController.UpdateValues(result_avatargrow.response.me);
			}
			catch
			{
				APIManager.ShowJsonErrorModal();
				result_avatargrow = null;
			}
		}
		else
		{
			result_avatargrow = null;
		}
		yield return result_avatargrow;
	}

	/// <summary>
	/// Same request flow as IAvatarSell, against avatar_evolution.php. The evolved avatar comes
	/// back as a UserAvatarEvolution inside result_avatarevolution.
	/// </summary>
	public IEnumerator IAvatarEvolution(List<int> ids, UnityAction retryAction)
	{
		string url = "avatar_evolution.php";
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("d", APIManager.GetDeviceID());
		for (int i = 0; i < ids.Count; i++)
		{
			dictionary.Add("ids[" + i + "]", ids[i] + "");
		}
		IEnumerator col = APIManager.GetAPIManager().GetData(url, dictionary, null, delegate
		{
			retryAction();
		}, null);
		yield return StartCoroutine(col);
		if (col.Current != null)
		{
			try
			{
				result_avatarevolution = JsonUtility.FromJson<AvatarEvolution>((string)col.Current);
				HeaderController.UpdateValues(result_avatarevolution.response.me);
			}
			catch
			{
				APIManager.ShowJsonErrorModal();
				result_avatarevolution = null;
			}
		}
		else
		{
			result_avatarevolution = null;
		}
		yield return result_avatarevolution;
	}

	/// <summary>
	/// Sends one avatar id and its new lock flag. The parsed reply is only yielded and is not kept
	/// in a field.
	/// </summary>
	public IEnumerator IAvatarLock(int id, int lock_flag, UnityAction retryAction)
	{
		string url = "avatar_lock.php";
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("d", APIManager.GetDeviceID());
		dictionary.Add("id", id + "");
		dictionary.Add("lock_flag", lock_flag + "");
		IEnumerator col = APIManager.GetAPIManager().GetData(url, dictionary, null, delegate
		{
			retryAction();
		}, null);
		yield return StartCoroutine(col);
		APIManager.ResponseBasePlusMe responseBasePlusMe;
		if (col.Current != null)
		{
			try
			{
				responseBasePlusMe = JsonUtility.FromJson<APIManager.ResponseBasePlusMe>((string)col.Current);
				HeaderController.UpdateValues(responseBasePlusMe.response.me);
			}
			catch
			{
				APIManager.ShowJsonErrorModal();
				responseBasePlusMe = null;
			}
		}
		else
		{
			responseBasePlusMe = null;
		}
		yield return responseBasePlusMe;
	}

	/// <summary>
	/// Exp gained by the target when useAvatar is consumed, taken from the consumed avatar's rank.
	/// The attribute bonus applies only when both attribute ids are equal. Example: grow_base 100,
	/// exp 200, grow_rate 0.5 and a matching bonus of 0.2 give (100 + 100) * 1.2 = 240. Both
	/// avatars must already be linked.
	/// </summary>
	public static float GetEXPOnEnhance(AvatarAPI.UserAvatar targetAvatar, AvatarAPI.UserAvatar useAvatar, AvatarAPI.ResponseAvatarDeckAPI result)
	{
		GetAvatarRank(targetAvatar.avatar.avatar_rank_id, result);
		AvatarAPI.AvatarRank avatarRank = GetAvatarRank(useAvatar.avatar.avatar_rank_id, result);
		float bonus = ((targetAvatar.avatar.avatar_attribute_id == useAvatar.avatar.avatar_attribute_id) ? avatarRank.grow_bonus : 0f);
		if (avatarRank != null)
		{
			return (avatarRank.grow_base + useAvatar.exp * avatarRank.grow_rate) * (1f + bonus);
		}
		Debug.LogError("useRank is Null");
		return 0f;
	}

	/// <summary>
	/// Cost uses the base avatar's rank. Example: exp 240 at grow_heart_exp 0.5 plus level 3 at
	/// grow_heart_level 10 gives 120 + 30 = 150.
	/// </summary>
	public static float GetFPCostOfEnhance(AvatarAPI.UserAvatar baseAvatar, float exp, int level, AvatarAPI.ResponseAvatarDeckAPI result)
	{
		AvatarAPI.AvatarRank avatarRank = GetAvatarRank(baseAvatar.avatar.avatar_rank_id, result);
		return exp * avatarRank.grow_heart_exp + level * avatarRank.grow_heart_level;
	}

	/// <summary>
	/// Overload for a linked UserAvatar; it forwards to the Avatar version.
	/// </summary>
	public static int GetAvatarEXPBaseByLevel(AvatarAPI.UserAvatar useravatar, int lv, AvatarAPI.ResponseAvatarDeckAPI result)
	{
		return GetAvatarEXPBaseByLevel(useravatar.avatar, lv, result);
	}

	/// <summary>
	/// Quadratic exp curve for the avatar's rank, cast toward zero to an int. Example: a 2, b 3, c
	/// 5 at lv 10 gives 200 + 30 + 5 = 235. Returns 0 when the rank id is not in result.
	/// </summary>
	public static int GetAvatarEXPBaseByLevel(AvatarAPI.Avatar avatar, int lv, AvatarAPI.ResponseAvatarDeckAPI result)
	{
		AvatarAPI.AvatarRank avatarRank = GetAvatarRank(avatar.avatar_rank_id, result);
		if (avatarRank != null)
		{
			return (int)(avatarRank.exp_curve_a * lv * lv + avatarRank.exp_curve_b * lv + avatarRank.exp_curve_c);
		}
		return 0;
	}

	/// <summary>
	/// Sale value from the avatar's rank, cast toward zero to an int. Example: sell_base 50 and exp
	/// 100 at sell_rate 0.3 give 80. The avatar must be linked.
	/// </summary>
	public static int GetFPValueBySellAvatar(AvatarAPI.UserAvatar useravatar, AvatarAPI.ResponseAvatarDeckAPI result)
	{
		AvatarAPI.AvatarRank avatarRank = GetAvatarRank(useravatar.avatar.avatar_rank_id, result);
		return (int)(avatarRank.sell_base + useravatar.exp * avatarRank.sell_rate);
	}

	/// <summary>
	/// Static forms of the Avatar rarity checks for a bare rank id, using the same pairs of ids.
	/// </summary>
	public static bool IsRareNormal(int avatar_rank_id)
	{
		return avatar_rank_id == 1 || avatar_rank_id == 2;
	}

	public static bool IsRareRare(int avatar_rank_id)
	{
		return avatar_rank_id == 3 || avatar_rank_id == 4;
	}

	public static bool IsRareSR(int avatar_rank_id)
	{
		return avatar_rank_id == 5 || avatar_rank_id == 6;
	}

	public static bool IsRareSSR(int avatar_rank_id)
	{
		return avatar_rank_id == 7 || avatar_rank_id == 8;
	}

	/// <summary>
	/// Returns an empty string when either value is zero or less. At or above the max level the
	/// number is wrapped in red. Example: (40, 40) gives
	/// "&lt;size=36&gt;Lv.&lt;b&gt;&lt;color=red&gt;40&lt;/color&gt;&lt;/b&gt;&lt;/size&gt;".
	/// </summary>
	public static string GetAvatarLevelText(int level, int maxlevel)
	{
		if (level <= 0 || maxlevel <= 0)
		{
			return "";
		}
		string text = "";
		text += "<size=36>Lv.<b>";
		if (maxlevel <= level)
		{
			text += "<color=red>";
		}
		text += level;
		if (maxlevel <= level)
		{
			text += "</color>";
		}
		text += "</b></size>";
		return text;
	}
}
