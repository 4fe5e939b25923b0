/*
 * Builds survival-mode waves and keeps the survival score and high-score display up to date. Wave
 * creation goes in a fixed order: reset a grid of rows (seconds) by five lanes, collect the
 * episode's creature IDs, set spawn chances, choose how many of each creature to spawn, place
 * civilians, place the creatures, and then turn the occupied cells into a Wave. A difficulty table
 * indexed from the wave number sets grid length, counts and enemy speed. Score rises through kill
 * and multi-kill events that are subscribed in OnEnable, and it updates the record label once the
 * stored high score is passed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using I2.Loc;
using Assets.Scripts;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Controllers;
using Assets.Plugins.Raldadex;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Scripts.Game;

public class SurvivalManager : MonoBehaviour {
	// Table Settings
	private class CoordinateValue {
		/// <summary>
		/// Grid cell position: RowCoord indexes _table's time rows and ColCoord indexes one of its
		/// five lanes.
		/// </summary>
		public int RowCoord;
		public int ColCoord;

		public CoordinateValue() {
			RowCoord = 0;
			ColCoord = 0;
		}
		public CoordinateValue(int r, int c) {
			RowCoord = r;
			ColCoord = c;
		}
	}

	//Score Variables
	private int _score;
	public int Score {
		get { return _score; }
		// Assigning the score also refreshes the in-game score label in Survival, and rewrites the
		// record label once the score passes the stored high score, so the record label follows a
		// new best live.
		set {
			_score = value;
			if (GamePanelView.CurrentGameType == GameTypes.Survival) {
				_pouSmash.CommonUiController.InGameUiObjects.LevelText.text = _score.ToString();
				if (GetSurvivalHighScore() < _score) {
					UpdateSurvivalRecordText(_score);
				}
			}
		}
	}

	public bool IsHighScore { get; set; }
	/// <summary>
	/// Makes the new-record banner show at most once per run until ResetSurvivalData clears it.
	/// </summary>
	private bool _isHighScoreTextShown;

	// Game Logic Variables
	public int LevelID { get; set; }
	public int WaveNo { get; set; }

	// Table Variables
	private List<int> EpisodeCreatureIDs;
	/// <summary>
	/// Keyed by the same IDs as EpisodeCreatureIDs, in the same insertion order, which
	/// PopulateTableWithCreatures relies on when it indexes both with one counter.
	/// </summary>
	private Dictionary<int, int> CreatureTypeAndAmountsDict;
	private Dictionary<int, int> CreatureSpawnChancesDict;
	private List<int> SideMoveableCreatureIDs;

	//Wave generation stuffes
	private int[,] _table;
	/// <summary>
	/// Row count of _table, and so the wave length in seconds. Cells hold 0 for empty, -2 for the
	/// cell just below a civilian, or a creature ID.
	/// </summary>
	private int _totalSeconds;
	public bool CheckCivviesForPlacement;
	public bool LargeCreaturesTake4Blocks;

	private int _civvieCount;

	//Difficulty Settings
	private Dictionary<int, SurvivalDifficultyData> _survivalDifficultyData = new Dictionary<int, SurvivalDifficultyData> {
		{ 1, new SurvivalDifficultyData(speedMultiplier:1f  , numberOfSeconds: 5 , maxMonsterDifficulty: 2 , maxCharacterCount: 15 , minMiniBossCount: 0 , maxMiniBossCount: 0 , minCivilians : 0 , maxCivilians : 2  )},
		{ 2, new SurvivalDifficultyData(speedMultiplier:1f  , numberOfSeconds: 10, maxMonsterDifficulty: 4 , maxCharacterCount: 20 , minMiniBossCount: 0 , maxMiniBossCount: 0 , minCivilians : 0 , maxCivilians : 4  ) },
		{ 3, new SurvivalDifficultyData(speedMultiplier:1.2f, numberOfSeconds: 15, maxMonsterDifficulty: 6 , maxCharacterCount: 30 , minMiniBossCount: 0 , maxMiniBossCount: 0 , minCivilians : 0 , maxCivilians : 6  ) },
		{ 4, new SurvivalDifficultyData(speedMultiplier:1.2f, numberOfSeconds: 25, maxMonsterDifficulty: 7 , maxCharacterCount: 45 , minMiniBossCount: 3 , maxMiniBossCount: 5 , minCivilians : 5 , maxCivilians : 10 ) },
		{ 5, new SurvivalDifficultyData(speedMultiplier:1.4f, numberOfSeconds: 30, maxMonsterDifficulty: 8 , maxCharacterCount: 60 , minMiniBossCount: 3 , maxMiniBossCount: 5 , minCivilians : 5 , maxCivilians : 10 ) },
		{ 6, new SurvivalDifficultyData(speedMultiplier:1.4f, numberOfSeconds: 30, maxMonsterDifficulty: 10, maxCharacterCount: 60 , minMiniBossCount: 5 , maxMiniBossCount: 10, minCivilians : 8 , maxCivilians : 15 ) },
		{ 7, new SurvivalDifficultyData(speedMultiplier:1.6f, numberOfSeconds: 30, maxMonsterDifficulty: 10, maxCharacterCount: 60 , minMiniBossCount: 5 , maxMiniBossCount: 10, minCivilians : 8 , maxCivilians : 15 ) },
		{ 8, new SurvivalDifficultyData(speedMultiplier:1.6f, numberOfSeconds: 30, maxMonsterDifficulty: 10, maxCharacterCount: 65 , minMiniBossCount: 6 , maxMiniBossCount: 10, minCivilians : 10, maxCivilians : 15 ) },
		{ 9, new SurvivalDifficultyData(speedMultiplier:1.8f, numberOfSeconds: 30, maxMonsterDifficulty: 10, maxCharacterCount: 65 , minMiniBossCount: 6 , maxMiniBossCount: 10, minCivilians : 10, maxCivilians : 15 ) },
		{ 10, new SurvivalDifficultyData(speedMultiplier:1.8f, numberOfSeconds: 30, maxMonsterDifficulty: 10, maxCharacterCount: 65 , minMiniBossCount: 7 , maxMiniBossCount: 10, minCivilians : 12, maxCivilians : 15 ) },
		{ 11, new SurvivalDifficultyData(speedMultiplier:1.8f, numberOfSeconds: 30, maxMonsterDifficulty: 10, maxCharacterCount: 65 , minMiniBossCount: 8 , maxMiniBossCount: 10, minCivilians : 12, maxCivilians : 15 ) }
	};
	/// <summary>
	/// One tier of survival difficulty. Waves map to tiers in blocks of five: the key is ceil(wave
	/// / 5), and waves above 50 use key 11. For example, wave 7 gives ceil(1.4) = 2, and wave 50
	/// gives 10.
	/// </summary>
	public class SurvivalDifficultyData {
		public float SpeedMultiplier;
		public int NumberOfSeconds;
		public int MaxMonsterDifficulty;
		public int MaxCharacterCount;
		public int MaxMiniBossCount;
		public int MaxCivilians;
		public int MinMiniBossCount;
		public int MinCivilians;
		public SurvivalDifficultyData(float speedMultiplier, int numberOfSeconds, int maxMonsterDifficulty, int maxCharacterCount, int minMiniBossCount, int maxMiniBossCount, int minCivilians, int maxCivilians) {
			SpeedMultiplier = speedMultiplier;
			NumberOfSeconds = numberOfSeconds;
			MaxMonsterDifficulty = maxMonsterDifficulty;
			MaxCharacterCount = maxCharacterCount;
			MaxMiniBossCount = maxMiniBossCount;
			MaxCivilians = maxCivilians;
			MinCivilians = minCivilians;
			MinMiniBossCount = minMiniBossCount;
		}
	}

	public PouSmash _pouSmash { get { return PouSmash.Instance; } }

	#region Monobehaviour methods
	public void ResetSurvivalData() {
		IsHighScore = false;
		_isHighScoreTextShown = false;
		Score = 0;
		WaveNo = 0;
		LevelID = 0;
	}

	/// <summary>
	/// Creates the lists and dictionaries that the wave methods clear and refill. It must run
	/// before any wave is built.
	/// </summary>
	public void Awake () {
		SideMoveableCreatureIDs = new List<int> { 6, 10, 13, 20, 31, 32 };
		IsHighScore = false;
		_isHighScoreTextShown = false;
		NumberOfenemiesOnWave = 0;
		EpisodeCreatureIDs = new List<int>();
		CreatureTypeAndAmountsDict = new Dictionary<int, int>();
		CreatureSpawnChancesDict = new Dictionary<int, int>();
	}

	/// <summary>
	/// Subscriptions here are matched by the removals in OnDisable, so a disabled manager stops
	/// scoring kills.
	/// </summary>
	public void OnEnable() {
		ResetSurvivalData();
		SmashController.DoubleKill += SmashController_MultiKill;
		SmashController.TripleKill += SmashController_MultiKill;
		BaseEnemyBehaviour.EnemyDeathStarted += EnemyDeathStarted;

		if (GamePanelView.CurrentGameType == GameTypes.Survival) {
			_pouSmash.CommonUiController.InGameUiObjects.EnableSurvivalRecordPanel(true);
			UpdateSurvivalRecordText(GetSurvivalHighScore());
		} else if (GamePanelView.CurrentGameType == GameTypes.StandardGame) {
			_pouSmash.CommonUiController.InGameUiObjects.EnableSurvivalRecordPanel(false);
		}
	}

	public void OnDisable() {
		SmashController.DoubleKill -= SmashController_MultiKill;
		SmashController.TripleKill -= SmashController_MultiKill;
		BaseEnemyBehaviour.EnemyDeathStarted -= EnemyDeathStarted;
	}
	#endregion

	/// <summary>
	/// For each creature in a multi-kill, adds (kill count - 1) times that creature's chi as a
	/// bonus. A double kill adds each creature's chi once more, and a triple kill adds it twice
	/// more. This comes on top of the per-death score from EnemyDeathStarted.
	/// </summary>
	private void SmashController_MultiKill(List<int> creatureIds) {
		if (GamePanelView.CurrentGameType == GameTypes.Survival) {
			foreach (int creatureId in creatureIds) {
				if (PouSmash.Instance.EpisodeEnemies.ContainsKey((EnemyType)creatureId)) {
					Score += (creatureIds.Count - 1) * PouSmash.Instance.EpisodeEnemies[(EnemyType)creatureId].EnemyChiAmount;
					if (PouSmash.Instance.UserData.UserProgress.SurvivalProgress != null
						&& PouSmash.Instance.UserData.UserProgress.SurvivalProgress.ContainsKey((int)PouSmash.Instance.EpisodeController.CurrentEpisode)
						&& PouSmash.Instance.UserData.UserProgress.SurvivalProgress[(int)PouSmash.Instance.EpisodeController.CurrentEpisode].HighScore < Score
						&& _isHighScoreTextShown == false) {

						_isHighScoreTextShown = true;
						MELRETRACoroutineController.StartChildCoroutine(SurvivalNewRecordCoroutine());
					}
				}
			}
		}
	}

	/// <summary>
	/// Friendly deaths score nothing. Every full ten combo adds 10% to the chi earned. With combo
	/// 25, Floor gives 2, so the multiplier is 1.2 and a 10-chi enemy scores 12. Below combo 10 the
	/// plain chi is added.
	/// </summary>
	private void EnemyDeathStarted(StandardEnemyBehaviour standardEnemyBehaviour) {
		if (GamePanelView.CurrentGameType == GameTypes.Survival
			&& standardEnemyBehaviour.IsActuallyFriend == false) {
			var comboCut = Mathf.Floor(PouSmash.Instance.GamePanelView.SmashController.ComboCount / 10) * 0.1f;
			Score = comboCut > 0 ? (int)(Score + standardEnemyBehaviour.Enemy.EnemyChiAmount * (1 + comboCut)) : Score + standardEnemyBehaviour.Enemy.EnemyChiAmount;
			if (PouSmash.Instance.UserData.UserProgress.SurvivalProgress != null
				&& PouSmash.Instance.UserData.UserProgress.SurvivalProgress.ContainsKey((int)PouSmash.Instance.EpisodeController.CurrentEpisode)
				&& PouSmash.Instance.UserData.UserProgress.SurvivalProgress[(int)PouSmash.Instance.EpisodeController.CurrentEpisode].HighScore < Score
				&& _isHighScoreTextShown == false) {

				_isHighScoreTextShown = true;
				MELRETRACoroutineController.StartChildCoroutine(SurvivalNewRecordCoroutine());
			}
		}
	}

	#region Wave Generation Methods
	public int NumberOfenemiesOnWave { get; set; }

	/// <summary>
	/// The order matters. The table must exist before civilians are placed, and SetCreatureIDList
	/// resets all counts to zero before DetermineCreatureAmounts fills them and sets _civvieCount.
	/// Civilians go in before creatures so the creature placement sees civilian cells. WaveNo is
	/// incremented after the table is built.
	/// </summary>
	public Wave CreateAndReturnWave(int seconds, int waveNo, bool usePreDeterminedTable = true) {

		//Special treatment for PreDeterminedTables
		if (usePreDeterminedTable) {
			int dictIndex = (waveNo > 50) ? 11 : Mathf.CeilToInt((waveNo / 5.0f));
			_totalSeconds = _survivalDifficultyData[dictIndex].NumberOfSeconds;
		}
		else {
			_totalSeconds = seconds;
		}

		CreateReferenceTable(_totalSeconds);

		SetCreatureIDList(_pouSmash.EpisodeController.CurrentEpisode);
		SetCreatureSpawnChances(waveNo, _pouSmash.EpisodeController.CurrentEpisode, 2, 75, 25);
		DetermineCreatureAmounts(waveNo, true);

		PlaceCivviesOnTable(_civvieCount);
		PopulateTableWithCreatures();

		WaveNo++;
		return TransformTableToWave();
	}

	/// <summary>
	/// Sorts the episode's enemies by difficulty, hardest first, then gives each a chance of
	/// maxChance - (count - i) * increment, never below minChance. With 5 enemies and (2, 75, 25),
	/// the hardest gets 75 - 10 = 65 and the easiest gets 75 - 2 = 73. The top value reachable is
	/// maxChance minus one increment.
	/// </summary>
	public void SetCreatureSpawnChances(int waveNo, EpisodeTypes episodeType, int incrementAmount, int maxChance, int minChance) {
		CreatureSpawnChancesDict.Clear();
		var tempList = _pouSmash.Episodes[episodeType].episodeEnemies.ToList();
		tempList.Sort((y, x) => _pouSmash.Enemies[(EnemyType)x].Difficulty.CompareTo(_pouSmash.Enemies[(EnemyType)y].Difficulty));

		//we always want to remove civvies from this list
		if (tempList.Contains(4))
			tempList.Remove(4);
		if (tempList.Contains(14))
			tempList.Remove(14);
		if (tempList.Contains(24))
			tempList.Remove(24);

		for (int i = 0; i < tempList.Count; i++) {
			CreatureSpawnChancesDict.Add(tempList[i], Mathf.Max(minChance,  maxChance - (Mathf.Abs(tempList.Count - i) * incrementAmount)));
		}
	}


	/// <summary>
	/// Removes three groups of IDs from the episode list and gives every remaining ID a count of
	/// zero in CreatureTypeAndAmountsDict, so later increments never meet a missing key.
	/// </summary>
	public void SetCreatureIDList(EpisodeTypes episodeType) {
		EpisodeCreatureIDs.Clear();
		CreatureTypeAndAmountsDict.Clear();
		EpisodeCreatureIDs = _pouSmash.Episodes[episodeType].episodeEnemies.ToList();
		if (EpisodeCreatureIDs.Contains(5) || EpisodeCreatureIDs.Contains(29) || EpisodeCreatureIDs.Contains(39)) {
			if (EpisodeCreatureIDs.Contains(5))
				EpisodeCreatureIDs.Remove(5);
			if (EpisodeCreatureIDs.Contains(29))
				EpisodeCreatureIDs.Remove(29);
			if (EpisodeCreatureIDs.Contains(39))
				EpisodeCreatureIDs.Remove(39);
		}

		if (EpisodeCreatureIDs.Contains(23) || EpisodeCreatureIDs.Contains(37) || EpisodeCreatureIDs.Contains(38)) {
			if (EpisodeCreatureIDs.Contains(23))
				EpisodeCreatureIDs.Remove(23);
			if (EpisodeCreatureIDs.Contains(37))
				EpisodeCreatureIDs.Remove(37);
			if (EpisodeCreatureIDs.Contains(38))
				EpisodeCreatureIDs.Remove(38);
		}

		if (EpisodeCreatureIDs.Contains(4) || EpisodeCreatureIDs.Contains(14) || EpisodeCreatureIDs.Contains(24)) {
			if (EpisodeCreatureIDs.Contains(4))
				EpisodeCreatureIDs.Remove(4);
			if (EpisodeCreatureIDs.Contains(14))
				EpisodeCreatureIDs.Remove(14);
			if (EpisodeCreatureIDs.Contains(24))
				EpisodeCreatureIDs.Remove(24);
		}

		foreach (var item in EpisodeCreatureIDs) {
			CreatureTypeAndAmountsDict.Add(item, 0);
		}
	}

	/// <summary>
	/// In the table path, the tier fixes the total count. Civilians and mini-bosses are drawn
	/// inclusively between their min and max, and the rest are normal monsters. Wave 20 uses tier
	/// 4: 45 total, with 4 bosses and 7 civilians leaving 34 monsters, so NumberOfenemiesOnWave is
	/// 38.
	/// </summary>
	private void DetermineCreatureAmounts(int waveNo, bool usePreDeterminedTable = true) {
		if (usePreDeterminedTable) {
			int dictIndex = (waveNo > 50) ? 11 : Mathf.CeilToInt((waveNo / 5.0f));
			int allowedTotal = _survivalDifficultyData[dictIndex].MaxCharacterCount;

			// Random.Range with int arguments excludes the upper bound, so the + 1 makes
			// MaxCivilians reachable.
			int civvieAmount = UnityEngine.Random.Range(_survivalDifficultyData[dictIndex].MinCivilians, _survivalDifficultyData[dictIndex].MaxCivilians + 1);

			int miniBossAmount = UnityEngine.Random.Range(_survivalDifficultyData[dictIndex].MinMiniBossCount, _survivalDifficultyData[dictIndex].MaxMiniBossCount + 1);
			_civvieCount = civvieAmount;

			List<int> ListOfNormalSurvivalMonsters = EpisodeCreatureIDs.ToList();
			// IDs above 100 count as mini-bosses and are kept out of the normal pool. Both pools
			// also drop enemies harder than the tier allows.
			ListOfNormalSurvivalMonsters.RemoveAll(x => x > 100);
			ListOfNormalSurvivalMonsters.RemoveAll(x => _pouSmash.Enemies[(EnemyType)x].Difficulty > _survivalDifficultyData[dictIndex].MaxMonsterDifficulty);
			ListOfNormalSurvivalMonsters.RemoveAll(x => { return x == 4 || x == 24 || x == 34; });

			List<int> ListOfMiniBosses = EpisodeCreatureIDs.ToList();
			ListOfMiniBosses.RemoveAll(x => x < 100);
			ListOfMiniBosses.RemoveAll(x => _pouSmash.Enemies[(EnemyType)x].Difficulty > _survivalDifficultyData[dictIndex].MaxMonsterDifficulty);

			int monsterAmount = allowedTotal - miniBossAmount - civvieAmount;
			NumberOfenemiesOnWave = monsterAmount + miniBossAmount;

			while (miniBossAmount > 0) {
				int random = UnityEngine.Random.Range(0, ListOfMiniBosses.Count);
				CreatureTypeAndAmountsDict[ListOfMiniBosses[random]]++;
				miniBossAmount--;
			}

			while (monsterAmount > 0) {
				int random = UnityEngine.Random.Range(0, ListOfNormalSurvivalMonsters.Count);
				CreatureTypeAndAmountsDict[ListOfNormalSurvivalMonsters[random]]++;
				monsterAmount--;
			}
		}
		else {
            // The multiplier is drawn between min(3, 2 + wave * 0.02) and 3. For wave 10 that
            // range is 2.2 to 3, giving about 22 to 30 enemies. Civilians then take 10 to 20
            // percent of that, truncated.
            int allowedMonsterAmount = (int)Mathf.Round(UnityEngine.Random.Range(Mathf.Min(3, 2 + (waveNo * 0.02f)), 3) * waveNo);
            int civvieAmount = (int)(UnityEngine.Random.Range(10, 21) * 0.01f * allowedMonsterAmount);
			_civvieCount = civvieAmount;
            int monsterAmount = allowedMonsterAmount - civvieAmount;
			NumberOfenemiesOnWave = monsterAmount;

			// Rejection sampling: a random enemy is counted only when a 1 to 100 roll is below its
			// spawn chance. Enemies with lower chances are therefore picked less often, and the
			// loop runs until the whole amount is placed.
			while (monsterAmount > 0) {
				int chance = UnityEngine.Random.Range(1, 101);
				int random = UnityEngine.Random.Range(0, EpisodeCreatureIDs.Count);
				if (chance < CreatureSpawnChancesDict[EpisodeCreatureIDs[random]]) {
					CreatureTypeAndAmountsDict[EpisodeCreatureIDs[random]]++;
					monsterAmount--;
				}

			}
		}
	}

	/// <summary>
	/// Places one cell or block per counted creature. The index i walks the dictionary count while
	/// reading EpisodeCreatureIDs, which works because both were built from the same list.
	/// </summary>
	private void PopulateTableWithCreatures() {
		for (int i = 0; i < CreatureTypeAndAmountsDict.Count; i++) {
			for (int j = CreatureTypeAndAmountsDict[EpisodeCreatureIDs[i]]; j > 0; j--) {
				PlaceCreatureOnTable(EpisodeCreatureIDs[i], LargeCreaturesTake4Blocks, CheckCivviesForPlacement);
			}
		}
	}

	/// <summary>
	/// Rows are seconds and the five columns are lanes. A new table is allocated on every wave
	/// because _totalSeconds can change between waves.
	/// </summary>
	public void CreateReferenceTable(int totalSeconds) {
		//Init table
		_table = new int[totalSeconds, 5];
		for (int i = 0; i < totalSeconds; i++) {
			for (int j = 0; j < 5; j++) {
				_table[i, j] = 0;
			}
		}
	}

	/// <summary>
	/// Picks random cells until the requested civilians are placed. A free cell is either empty or
	/// one already marked -2. The civilian ID is 4 in Genesis and otherwise 10 * episode value + 4,
	/// so episode value 2 gives 24. The cell below each civilian is marked -2, which keeps
	/// creatures out of that single-cell spot.
	/// </summary>
	public void PlaceCivviesOnTable(int civvieCount) {
		int i = civvieCount;
		while (i > 0) {
			int random = UnityEngine.Random.Range(0, (5 * _totalSeconds) - 1);
			int r = random / 5;
			int c = random % 5;
			if (_table[r, c] == 0 || _table[r, c] == -2) {
				if (_pouSmash.EpisodeController.CurrentEpisode == EpisodeTypes.Genesis) {
					_table[r, c] = 4;
               }
                else {
				_table[r, c] = 10 * (int)_pouSmash.EpisodeController.CurrentEpisode + 4;
				}
				if (r < _totalSeconds - 1) {
					_table[r + 1, c] = -2;
				}
				i--;
			}
		}
	}

	/// <summary>
	/// Lists every top-left corner whose 2x2 block is free. The last row and the last column are
	/// skipped so the block stays inside the grid.
	/// </summary>
	private List<CoordinateValue> ReturnEmptyFourBlockLocations(bool checkForCivvieProximity = true) {
		var cList = new List<CoordinateValue>();
		for (int rowCoord = 0; rowCoord < _totalSeconds; rowCoord++) {
			for (int colCoord = 0; colCoord < 5; colCoord++) {
				if (rowCoord < _totalSeconds - 1 && colCoord < 4) {
					if (CheckImmediateVicinityForFourBlocks(rowCoord, colCoord, CheckCivviesForPlacement)) {
						cList.Add(new CoordinateValue(rowCoord, colCoord));
					}
				}
			}
		}
		return cList;
	}

	/// <summary>
	/// Lists empty cells. When proximity checking is on, it skips cells directly under a -1 marker,
	/// except in row 0, which has nothing above it.
	/// </summary>
	private List<CoordinateValue> ReturnEmptyLocations(bool checkForCivvieProximity = true) {
		var cList = new List<CoordinateValue>();
		for (int rowCoord = 0; rowCoord < _totalSeconds; rowCoord++) {
			for (int colCoord = 0; colCoord < 5; colCoord++) {
				if (checkForCivvieProximity && rowCoord > 0) {
					if (_table[rowCoord, colCoord] == 0 && _table[rowCoord - 1, colCoord] != -1) {
						cList.Add(new CoordinateValue(rowCoord, colCoord));
					}
				}
				else {
					if (_table[rowCoord, colCoord] == 0) {
						cList.Add(new CoordinateValue(rowCoord, colCoord));
					}
				}
			}
		}
		return cList;
	}

	/// <summary>
	/// Tests a 2x2 block starting at (r, c). With proximity checking on, and when not on the top
	/// row or left edge, it also looks at the two cells above the block.
	/// </summary>
	private bool CheckImmediateVicinityForFourBlocks(int r, int c, bool checkForCivvieProximity = true) {
		if (checkForCivvieProximity && r > 0 && c > 0) {
			return _table[r, c] == 0
				&& _table[r + 1, c] == 0
				&& _table[r, c + 1] == 0
				&& _table[r + 1, c + 1] == 0
				&& _table[r - 1, c] != 1
				&& _table[r - 1, c + 1] != -1;
		}
		else {
			return _table[r, c] == 0
				&& _table[r + 1, c] == 0
				&& _table[r, c + 1] == 0
				&& _table[r + 1, c + 1] == 0;
		}
	}

	/// <summary>
	/// Mini-bosses, detected when the enemy's string form contains MiniBoss, fill a 2x2 block when
	/// four-block placement is on. Other creatures take only the chosen corner cell. If no free
	/// block is left, placement falls back to single empty cells for this creature. If no empty
	/// cell remains either, indexing the empty list throws.
	/// </summary>
	private void PlaceCreatureOnTable(int id, bool largeCreaturesAreFourBlocks = true, bool checkForCivvieProximity = true) {
		bool isBlock = _pouSmash.Enemies[(EnemyType)id].ToString().Contains("MiniBoss");
		List<CoordinateValue> cList = new List<CoordinateValue>();
		if (largeCreaturesAreFourBlocks) {
			cList = ReturnEmptyFourBlockLocations(checkForCivvieProximity);
        }
        else {
			cList = ReturnEmptyLocations(checkForCivvieProximity);
		}

		if (cList.Count == 0) {
			largeCreaturesAreFourBlocks = false;
			cList = ReturnEmptyLocations(checkForCivvieProximity);
		}

		var c = cList[UnityEngine.Random.Range(0, cList.Count)];
		_table[c.RowCoord, c.ColCoord] = id;

		if (largeCreaturesAreFourBlocks && isBlock) {
			_table[c.RowCoord + 1, c.ColCoord] = id;
			_table[c.RowCoord, c.ColCoord + 1] = id;
			_table[c.RowCoord + 1, c.ColCoord + 1] = id;
		}
	}

	/// <summary>
	/// Scans row by row, so enemies are added in time order. The column becomes a 1-based lane and
	/// the row becomes the spawn time. Creature IDs in SideMoveableCreatureIDs get a random
	/// movement value from 0 to 2, and the rest get 0. A mini-bosses's 2x2 block yields four
	/// entries with its ID.
	/// </summary>
	private Wave TransformTableToWave() {
		var wave = new Wave();
		for (int r = 0; r < _totalSeconds; r++) {
			for (int c = 0; c < 5; c++) {
				if (_table[r, c] != 0 && _table[r, c] != -1 && _table[r, c] != -2) {
					if (SideMoveableCreatureIDs.Contains(_table[r, c])) {
						wave.waveEnemies.Add(new EnemyDetails(_table[r, c], UnityEngine.Random.Range(0, 3), c + 1, r));

					}
					else {
						wave.waveEnemies.Add(new EnemyDetails(_table[r, c], 0, c + 1, r));
					}
				}
			}
		}
		return wave;
	}
	#endregion

	#region Method Helpers
	/// <summary>
	/// Adds the plain chi with no combo bonus and no record check.
	/// </summary>
	public void UpdateScore(StandardEnemyBehaviour enemyBehaviour) {
		Score += enemyBehaviour.Enemy.EnemyChiAmount;
	}

    /// <summary>
    /// Deactivating before activating restarts the banner even if it is already showing. It hides
    /// again after three seconds.
    /// </summary>
    IEnumerator SurvivalNewRecordCoroutine() {
        PouSmash.Instance.GamePanelView.SurvivalNewRecordText.gameObject.SetActive(false);
        PouSmash.Instance.GamePanelView.SurvivalNewRecordText.gameObject.SetActive(true);
        yield return new WaitForSeconds(3);
        PouSmash.Instance.GamePanelView.SurvivalNewRecordText.gameObject.SetActive(false);
    }

	/// <summary>
	/// In table mode, the speed comes from the current tier and is lowered outside Genesis: 0.1 for
	/// waves 11 to 30, 0.2 for 31 to 40, and 0.3 above 40. Wave 35 gives tier 7, so 1.6 - 0.2 =
	/// 1.4.
	/// </summary>
	public float GetMovementSpeedFactor(bool usePreDeterminedTable = true) { 
		if (usePreDeterminedTable) {
			int dictIndex = (WaveNo > 50) ? 11 : Mathf.CeilToInt((WaveNo / 5.0f));

			float speedFactor = _survivalDifficultyData[dictIndex].SpeedMultiplier;

			if (PouSmash.Instance.EpisodeController.CurrentEpisode > EpisodeTypes.Genesis) {
				if (WaveNo > 10 && WaveNo < 31)
					speedFactor = speedFactor - 0.1f;
				else if (WaveNo > 30 && WaveNo < 41)
					speedFactor = speedFactor - 0.2f;
				else if (WaveNo > 40)
					speedFactor = speedFactor - 0.3f;
			}
			return speedFactor;
		}
		else {
			// WaveNo / 2 is integer division. Wave 7 gives 4 * 0.2 = 0.8, raised to 1. Wave 15
			// gives 1.6. Wave 20 gives 2.2, capped at 2.
			float factor = (1 + (WaveNo / 2)) * (float)0.2;
			if (factor <= 1)
				return 1;
			if (factor > 2)
				return 2;
			return factor;
		}
	}

	private void UpdateSurvivalRecordText(int score) {
		_pouSmash.CommonUiController.InGameUiObjects.SurvivalHighScoreText.text = I2.Loc.ScriptLocalization.Game_Survival_HighScore_Desc + score;
	}

	/// <summary>
	/// Returns 0 when there is no progress record for the current episode, so any positive score
	/// then counts as above the record.
	/// </summary>
	private int GetSurvivalHighScore() {
		if (_pouSmash.UserData.UserProgress.SurvivalProgress != null && _pouSmash.UserData.UserProgress.SurvivalProgress.ContainsKey((int)_pouSmash.EpisodeController.CurrentEpisode)) {
			return _pouSmash.UserData.UserProgress.SurvivalProgress[(int)_pouSmash.EpisodeController.CurrentEpisode].HighScore;
		}
		return 0;
	}

	#endregion
}
