using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DiceSuite
{
	/// <summary>
	/// A major object meant to be set up in your level.
	/// It manages the DieColor and the dice types within.
	/// </summary>
	public class DieManager : MonoBehaviour
	{
		// Events - You can use these!
		public System.Action RollFinished = () => { };
		public System.Action RollReset = () => { };
		public System.Action RollStarted = () => { };
		private System.Action<bool> Launch = (bool a) => { };
		public System.Action AllHome = () => { };
		// Variables and Properties
		public static DieManager Instance { get; private set; }
		public bool ForceUseTriggersForLanding;
		public DieGather dieGather;
		public DieClicker dieClicker;
		public Transform DieEnterTransform;
		public DieRemover DieExit;
		Transform DieExitTransform;
		[Header("Dice - Order Important")]
		public DieColor[] AllUsedColors;
		List<DiePool> DicePools;
		[SerializeField] GameObject DicePoolsTransform;	// Just used to keep the Hierarchy looking neat and clean
		//
		[Header("Dice Caller")]
		public bool BringHomeAllAtOnce;
		public bool FastGroup;
		//
		[Header("Dice Throw")]
		public float ForceMulti;
		public float TorqueMulti;
		public float WiggleDivisor;
		//
		bool canToss = true;
		bool rolling = false;
		bool rollCanBeReset = false;
		Dictionary<DieColor, List<Die>> All_Dice;
		int registeredDice;
		int[] LastAssign;
		bool inDiceCallerCoroutine = false;
		Coroutine diceCallerRoutine;
		bool DiceComingHome = false;
		int DiceHome;
		/// <summary>
		/// Can the player roll the dice?
		/// </summary>
		public bool CanToss
		{
			// The getter and setter both check StateRunning, so tossing stays off while dice are
			// rolling or coming home, even if true is set.
			get { return !StateRunning && canToss; }
			private set { canToss = !StateRunning && value; }
		}
		public bool SetCanToss(bool toss)
		{
			// The flag can only change after a roll has started; a reset fires once per roll
			// because the flag is cleared here.
			if (rollCanBeReset)
			{
				CanToss = toss;
				if (CanToss) { RollReset?.Invoke(); rollCanBeReset = false; }
			}
			return CanToss;
		}
		public List<DieInfo> CurrentDice { get; private set; }
		List<bool[]> assignColor;
		public bool StateRunning { get { return rolling || DiceComingHome; } }
		readonly WaitForSeconds wait = new(0.1f);

		void Awake()
		{
			// Keeps only the first manager; any later one destroys its whole GameObject.
			if (Instance == null) Instance = this;
			else Destroy(this.gameObject);
		}

		private void Start()
		{
			DieExitTransform = DieExit.transform;
			AllHome += DieExit.Remove;
			CurrentDice = new List<DieInfo>();
			All_Dice = new Dictionary<DieColor, List<Die>>();
			for (int i = 0; i < AllUsedColors.Length; i++)
			{
				All_Dice.Add(AllUsedColors[i], new List<Die>());
				// Each colour's index is its slot in AllUsedColors, so reordering the array
				// changes which pool and home spots a colour uses.
				AllUsedColors[i].index = i;
			}
			LastAssign = new int[AllUsedColors.Length];
			for (int i = 0; i < LastAssign.Length; i++)
			{
				// -1 never equals a real count, so the first AssignDice call updates every colour.
				LastAssign[i] = -1;
			}
			DicePools = new List<DiePool>();
			for (int i = 0; i < AllUsedColors.Length; i++)
			{
				var newColorTransformGO = new GameObject(AllUsedColors[i].name);
				newColorTransformGO.transform.SetParent(DicePoolsTransform.transform);
				newColorTransformGO.transform.position = Vector3.zero;
				var dicePool = newColorTransformGO.AddComponent<DiePool>();
				dicePool.Pool = new List<Die>();
				DicePools.Add(dicePool);
			}

			// Setup the rigidbody reference, this is useful as it keeps all the rigidbodies packed in memory, which makes the "gather" update much faster
			// It works like this because no Monobehaviours are involved, so it can be considered a flat list rather than all the objects spread out in unknown memory space
			// which is how a loop through transforms is.
			int totalDice = 0;
			for (int i = 0; i < AllUsedColors.Length; i++)
			{
				totalDice += AllUsedColors[i].PositionVectors.vectors.Length;
			}
			assignColor = new List<bool[]>();
			for (int i = 0; i < AllUsedColors.Length; i++)
			{
				var newAssign = new bool[AllUsedColors[i].PositionVectors.vectors.Length];
				for (int j = 0; j < newAssign.Length; j++)
				{
					newAssign[j] = true;
				}
				assignColor.Add(newAssign);
			}
			// Setup rigidbodies collection reference
			dieGather.rigidbodies = new Rigidbody[totalDice];
			totalDice = 0;
			// Spawn Dice
			for (int i = 0; i < DicePools.Count; i++)
			{
				DicePools[i].Pool = new List<Die>();
				for (int j = 0; j < AllUsedColors[i].PositionVectors.vectors.Length; j++)
				{
					var die = Instantiate(AllUsedColors[i].DicePrefab, DieEnterTransform.position, Quaternion.identity, DicePools[i].transform);
					DicePools[i].Pool.Add(die.GetComponent<Die>());
					dieGather.rigidbodies[totalDice] = die.GetComponent<Rigidbody>();
					totalDice++;
				}
			}
			if (!DicePoolsTransform.activeInHierarchy) DicePoolsTransform.SetActive(true);
			// Set up and show only the dice we need.
			var thisAssign = new int[AllUsedColors.Length];
			for (int i = 0; i < thisAssign.Length; i++)
			{
				thisAssign[i] = AllUsedColors[i].PositionVectors.vectors.Length;
			}
			AssignDice(thisAssign);
		}
		public void SetBringHomeAllAtOnce(bool set)
		{
			BringHomeAllAtOnce = set;
		}
		/// <summary>
		/// Roll the registered dice
		/// </summary>
		public void Roll()
		{
			// Ignored while a roll or a return home is in progress.
			if (!CanToss) return;
			rolling = true;
			RollStarted?.Invoke();
			rollCanBeReset = true;
			CurrentDice.Clear();
			Launch?.Invoke(false);
		}
		/// <summary>
		/// Sets how many dice of each color are used, and sends the dice to their home positions,
		/// which helps stagger out the dice so they have room to roll without bumping into each other inside the encasement.
		/// thisAssign represents the total number of dice, per die color to roll
		///  For example if you are only using 3 die colors, your thisAssign is a int[] of length 3.
		/// </summary>
		/// <param name="thisAssign"></param>
		public bool AssignDice(int[] thisAssign)
		{
			// Refused while dice are moving, since it restarts the caller.
			if (StateRunning) return false;
			for (int a = 0; a < thisAssign.Length; a++)
			{
				if (LastAssign[a] != thisAssign[a])
				{
					for (int b = 0; b < DicePools[a].Pool.Count; b++)
					{
						// The limit is applied again for each die, so the stored count is the
						// colour's limited value.
						thisAssign[a] = DicePools[a].Pool[b].color.LimitDieValue(thisAssign[a]);
						// Dice past the count are flagged to go to the exit rather than home; they
						// are not deactivated here.
						if (b >= thisAssign[a])
						{
							assignColor[a][b] = false;
						}
						else
						{
							if (!DicePools[a].Pool[b].gameObject.activeInHierarchy) DicePools[a].Pool[b].gameObject.SetActive(true);
							assignColor[a][b] = true;	// Used in the DiceCaller to know which ones we need to keep around and return home (All_Dice gets popultated each roll)
						}
					}
				}
				LastAssign[a] = thisAssign[a];
			}
			CallTheDiceCaller();
			return true;
		}
		/// <summary>
		/// Called by an individual die (initiated from the DieTrigger onTriggerEnter) when it is rolling
		/// </summary>
		/// <param name="dice"></param>
		/// <param name="on"></param>
		public void LandedOn(Die dice, int on)
		{
			// Landings outside a roll, or from unregistered dice, are ignored.
			if (!rolling) return;
			if (!dice.registered) return;
			var dieInfo = new DieInfo() { die = dice, Color = dice.color, LandedOn = on };
			CurrentDice.Add(dieInfo);
			/* Die Landing in DieManager is based on the number of dice being in this current array, because it contains the data that was destined for this roll.
			It is added to in the order the dice collide and turn their physics off and begins the event to rotate them in the correct order to display the final dice facing
			 */
			if (CurrentDice.Count == registeredDice)
			{
				rolling = false;
				RollFinished?.Invoke();
				CallTheDiceCaller();
			}
		}
		public List<int> GetLandedOnByColor(DieColor color)
		{
			// Returns null, not an empty list, before any die has landed.
			if (CurrentDice.Count == 0) return null;
			var ret = new List<int>();
			for (int i = 0; i < CurrentDice.Count; i++)
			{
				if (CurrentDice[i].Color == color)
				{
					ret.Add(CurrentDice[i].LandedOn);
				}
			}
			return ret;
		}
		/// <summary>
		/// Called by an individual die, when it is home.
		/// </summary>
		/// <param name="dice"></param>
		public void ImHome(Die dice)
		{
			// Ignores arrivals when no return is under way, so a stray call cannot finish one.
			if (!DiceComingHome || !dice.registered) return;
			DiceHome++;
			// AllHome fires once, when the count reaches the registered total; DieExit.Remove then
			// hides dice that reached the exit.
			if (DiceHome == registeredDice)
			{
				DieAudio.Instance.PlaySound("CanToss");
				AllHome?.Invoke();
				DiceComingHome = false;
				SetCanToss(true);
			}
		}
		/// <summary>
		/// Registers a die so it is launched with the next roll
		/// </summary>
		/// <param name="die"></param>
		/// <param name="dieColor"></param>
		/// <returns></returns>
		public bool RegisterDie(Die die, DieColor dieColor)
		{
			All_Dice.TryGetValue(dieColor, out var dicelist);
			// Throws if dieColor was not in AllUsedColors at Start, because dicelist stays null.
			if (dicelist.Contains(die)) return false;	// Cannot register something that is currently registered
			die.rb.isKinematic = true;
			Launch += die.Launch;
			dicelist.Add(die);
			registeredDice++;
			return true;
		}
		public void UnregisterDie(Die die, DieColor dc)
		{
			if (All_Dice.TryGetValue(dc, out var dicelist) && die.registered)
			{
				dicelist.Remove(die);
				Launch -= die.Launch;
				registeredDice--;
				// While a roll is open, the die's landed result is dropped too so the results
				// match the dice.
				if (!CanToss) RemoveFromCurrentDice(die);
			}
		}
		void RemoveFromCurrentDice(Die dice)
		{
			int index = -1;
			for (int i = 0; i < CurrentDice.Count; i++)
			{
				if (CurrentDice[i].die == dice)
				{
					index = i;
					break;
				}
			}
			if (index != -1) CurrentDice.RemoveAt(index);
		}
		// Used for the Dice Caller Coroutine
		void CallTheDiceCaller()
		{
			// Only one caller runs at a time; a new call stops the old one mid-return.
			if (inDiceCallerCoroutine) StopCoroutine(diceCallerRoutine);
			diceCallerRoutine = StartCoroutine(DiceCaller());
		}
		IEnumerator DiceCaller()
		{
			inDiceCallerCoroutine = true;
			// Copied so changing the setting mid-return does not mix modes.
			bool atOnce = BringHomeAllAtOnce;
			DiceComingHome = true;
			DiceHome = 0;
			// A fast-group request lasts for one return only.
			FastGroup = false;
			int DieCount = 0;
			int index = 0;
			foreach (var item in All_Dice)
			{
				DieCount += item.Value.Count;
				// All at once starts every colour together; otherwise each colour waits for the
				// previous one.
				if (atOnce) StartCoroutine(SetDefaultPositions(item.Key, item.Value, index));
				else yield return StartCoroutine(SetDefaultPositions(item.Key, item.Value, index));
				index++;
			}
			yield return null;
			// With no dice nothing would call ImHome, so the return state is cleared here.
			if (DieCount == 0) DiceComingHome = false;
			inDiceCallerCoroutine = false;
		}
		IEnumerator SetDefaultPositions(DieColor color, List<Die> ColorDice, int index)
		{
			if (ColorDice.Count == 0) yield break;
			// Sorted by landed face, so lower results take the earlier home spots.
			ColorDice.Sort((Die a, Die b) => a.LandedOn.CompareTo(b.LandedOn));
			for (int i = 0; i < ColorDice.Count; i++)
			{
				if (!ColorDice[i].isActiveAndEnabled) continue;
				Vector3 pos;
				if (assignColor[index][i]) pos = AllUsedColors[color.index].PositionVectors.vectors[i];
				else pos = DieExitTransform.position;
				// A die already within 0.1 of its spot counts as home without moving.
				if (Vector3.Distance(ColorDice[i].t.position, pos) > 0.1f)
				{
					ColorDice[i].SetDefaultLocation(pos);
					DieAudio.Instance.PlaySound("DiePull");
					// Waits 0.1 s between pulls to space the dice unless FastGroup is set.
					if (!FastGroup) yield return wait;
				}
				else
				{
					ImHome(ColorDice[i]);
				}
			}
			yield return null;
		}
	}
}
