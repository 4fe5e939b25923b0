/*
 * Holds tuning values shared across the game: projectile and spell speeds, spell radii and
 * durations, failed-screen amounts, open and close times, and preference key strings.
 */
using UnityEngine;
/// <summary>
/// All fields except MAP_ATMOSPHERE_AUDIO_VOLUME are static but neither const nor readonly, so any
/// code can change them at runtime and every later reader sees the new value.
/// </summary>
public static class TempConstants
{
	public static float DEFAULT_PROJECTILE_SPEED = 3f;
	public static float WAVE_INDICATOR_UPDATE_DELTA = 0.02f;
	public static float WAVE_INDICATOR_LERP_DELTA = 0.1f;
	public static float SIDE_MOVEMENT_SPEED_SUBTRACTION_FACTOR = .5f;
	public static int MAX_AURA_LEVEL = 7;
	public static int MAX_SKILL_LEVEL = 3;
	public static int FAILEDSCREEN_VIDEOTIME = 5;
	public static int FAILEDSCREEN_CONTINUE_WITH_BASE_CHI_AMOUNT = 3500;
	public static int FAILEDSCREEN_CONTINUE_WITH_CHI_INCREASE_AMOUNT = 2000;

	// Knob open and close time
	public static float AURA_OPEN_CLOSE_TIME = 1.0f;
	public static float SHIELD_OPEN_CLOSE_TIME = 1.0f;
	public static float CLOUD_OPEN_CLOSE_TIME = 1.0f;

	// Spell Radiuses
	public static float LEVEL_1_SPELL_RADIUS = 5;
	/// <summary>
	/// Radii grow with level: 5, 6.5 and 8.
	/// </summary>
	public static float LEVEL_2_SPELL_RADIUS = 6.5f;
	public static float LEVEL_3_SPELL_RADIUS = 8f;

	// Spell Usage Amount
	public static int START_SPELL_USAGE_AMOUNT_FOR_UPGRADE_PURCHASE = 20;
	public static int INCREASE_AMOUNT_OF_SPELL_USAGE_FOR_UPGRADE_PURCHASE = 10;

	// Fire ball
	public static float MIN_SPAWN_DISTANCE_BETWEEN_FIREBALLS = 0.5f;
	public static float FIREBALL_SPEED = 3;
	public static float TIME_BETWEEN_FIREBALLS = 0.5f;
	/// <summary>
	/// Declared as a float although it holds a whole count.
	/// </summary>
	public static float NUMBER_OF_FIREBALLS = 3;

	// Snow Storm
	public static float DEFAULT_SLOW_DURATION = 5;
	public static float DEFAULT_SLOW_FACTOR = 0.5f;

	// Heal
	public static float HEAL_AMOUNT = 20;

	// WhirlWind
	public static float WHIRLWIND_PUSH_SPEED = 5;
	/// <summary>
	/// WhirlWind.Initialize copies this into SpellTime, and the push speed above into PushSpeed,
	/// when those fields are zero.
	/// </summary>
	public static float WHIRLWIND_PUSH_TIME = 5;

	// Audio volumes

	public static readonly float MAP_ATMOSPHERE_AUDIO_VOLUME = 0.8f;

	// Chakra alert keys
	public static string CHAKRA1_NEWLY_OPENED_PREFS_KEY = "CHAKRA1_NEWLY_OPENED_PREFS_KEY";
	/// <summary>
	/// Each of these key strings is spelled exactly like its field name.
	/// </summary>
	public static string CHAKRA2_NEWLY_OPENED_PREFS_KEY = "CHAKRA2_NEWLY_OPENED_PREFS_KEY";
	public static string CHAKRA3_NEWLY_OPENED_PREFS_KEY = "CHAKRA3_NEWLY_OPENED_PREFS_KEY";
}
