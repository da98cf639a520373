/*
 * Maps entity names to integer ids. Every member except GHOST_WOMAN and V2, V3, V5, V6, V8, V9,
 * V11 and V12 sets its value explicitly. Several names share one value, and a few ids lie outside
 * the 0 to 16384 span the rest keep to.
 */
namespace CurseOfTheCrescentIsleDX.Gameplay
{
	public enum EntityType
	{
		EMPTY = 0,
		TOWER_TILE = 1289,
		TOWER_TILE2 = 256,
		NORMAL = 16384,
		BLANK = 85,
		FIRE_HEAD = 1553,
		FIRE_VERT_NECK = 1681,
		COIN = 3361,
		COIN_DISAPPEARING_IMAGE = 68235,
		DROPPING_BLOCK = 524,
		END_TILE = 16383,
		ICE_DUDE = 5,
		CARFEE = 9,
		SHRINKER_GROWER = 10,
		SPIKY_MASHER_UP_DOWN = 15,
		SPIKY_MASHER_LEFT_RIGHT = 17,
		FIRE_FLIPPER = 144,
		MOBYM = 257,
		DRILL = 641,
		GRAVITY_FLIPPER = 645,
		GRAVITY_FLIPPER_IMAGE = 8675309,
		WOOD_MOBYM = 1039,
		SHELL_SPITTER = 273,
		HOURGLASS = 260,
		/// <summary>
		/// The members between 16366 and 16382, from SPIT_ROCK onward, use each of those ids once,
		/// counting down below END_TILE; 16365 is the next unused one in that run.
		/// </summary>
		SPIT_ROCK = 16382,
		DRILLABLE_ROCK = 525,
		BROKEN_ROCKS = 661,
		BOSS1_CHIN = 16381,
		BOSS1_EYE = 16380,
		STALACTITE = 655,
		STALACTITE_LEFT = 16379,
		STALACTITE_RIGHT = 16378,
		BOSS1 = 16377,
		VERTICAL_FIRE = 2844,
		SHOOTS_LEFT = 1810,
		SHOOTS_RIGHT = 1683,
		SHOOTS_LEFT_BLUE = 2590,
		SHOOTS_RIGHT_BLUE = 2462,
		HORIZONTAL_FIRE = 2972,
		SMOKE = 1045,
		BOSS2_STATE_1 = 16368,
		BOSS2_STATE_2 = 16367,
		BOSS2_STATE_3 = 16366,
		BOSS2_STATE_4 = 98765,
		BOSS2_SHOT = 16376,
		BOSS3 = 16375,
		BOSS3_EYE = 16374,
		BOSS4 = -1,
		TIME_STOPPED_ANIMATION = 16373,
		CLOUD = 13,
		BIG_SHADOW = 7829,
		GHOST_MAN = 2600,
		/// <summary>
		/// With no initializer GHOST_WOMAN is GHOST_MAN plus one, so 2601, and it moves if
		/// GHOST_MAN is renumbered.
		/// </summary>
		GHOST_WOMAN,
		PINK_PETALS = 16372,
		TAN_PETALS = 16371,
		EXPLOSION = 16000,
		VISHNU_KURMA_1 = 608,
		VISHNU_KURMA_2 = 609,
		VISHNU_KURMA_3 = 610,
		VISHNU_KURMA_4 = 736,
		VISHNU_KURMA_5 = 737,
		VISHNU_KURMA_6 = 738,
		VISHNU_KURMA_7 = 864,
		VISHNU_KURMA_8 = 865,
		VISHNU_KURMA_9 = 866,
		VISHNU_KURMA_10 = 992,
		VISHNU_KURMA_11 = 993,
		VISHNU_KURMA_12 = 994,
		VISHNU_NARASIMHA_1 = 2061,
		VISHNU_NARASIMHA_2 = 2062,
		VISHNU_NARASIMHA_3 = 2189,
		VISHNU_NARASIMHA_4 = 2190,
		VISHNU_NARASIMHA_5 = 2317,
		VISHNU_NARASIMHA_6 = 2318,
		VISHNU_MATSYA = 1281,
		VISHNU_KURMA = 667,
		VISHNU_VARAHA = 996,
		/// <summary>
		/// Shares 2190 with VISHNU_NARASIMHA_4, so the two compare equal, cannot be separate case
		/// labels in one switch, and ToString on 2190 may return either name.
		/// </summary>
		VISHNU_NARASIMHA = 2190,
		VINE_MIDDLE = 1809,
		VINE_BOTTOM = 1937,
		PEBBLE = 16370,
		BOSS2 = 16369,
		EARTH = 2831,
		MOON = 3087,
		GOD_PELLET = 77777,
		ADAM = 671,
		BANJOMIKE = 903,
		PARISH = 670,
		REDGIRL = 669,
		STEPH = 800,
		GREENGIRL = 799,
		MATCHSTICK = 797,
		MYSTIC = 798,
		RED_ATTENDANT = 1052,
		GREEN_GUY = 1053,
		DUDE_ATTENDANT = 1054,
		CYAN_LADY = 906,
		KONRAD = 2207,
		LINCOLN = 2208,
		WARLOCK = 2064,
		BUFFALO_DEMON = 2579,
		RIGHT_HAND = 2069,
		LEFT_HAND = 2326,
		BOSS4_SHOT = 2065,
		BOSS4_SHOT_IMAGE = 90909090, //no image
		BOSS4_LEG = 2841,
		LAST_STAGE_SPIKE = 650,

		/* PUZZLE STAGE PIECES */
		CHAKRAM = 530, STONE_CHAKRAM = 529, SET_CHAKRAM = 531,
		/// <summary>
		/// With the chakram line, the four pieces fill 529 to 540 in stone, plain, set order, so
		/// plain is stone plus 1 and set is stone plus 2.
		/// </summary>
		LOTUS = 533, STONE_LOTUS = 532, SET_LOTUS = 534,
		SHELL = 536, STONE_SHELL = 535, SET_SHELL = 537,
		MACE = 539, STONE_MACE = 538, SET_MACE = 540,


		/* ANIMATED TILES */
		RAIN = 911,

		GLASS_TILE = 1670, //This is the same id as a part of the animation.

		GLASS_TILE2 = 1424, GLASS_TILE3 = 1425,

		GLASS_TILE_UL1 = 1812, GLASS_TILE_UR1 = 1813,
		GLASS_TILE_UL2 = 1814, GLASS_TILE_UR2 = 1815,
		GLASS_TILE_UL3 = 1816, GLASS_TILE_UR3 = 1817,
		/// <summary>
		/// Each lower glass tile is its upper counterpart plus 128, e.g. UL1 is 1812 and LL1 is
		/// 1940.
		/// </summary>
		GLASS_TILE_LL1 = 1940, GLASS_TILE_LR1 = 1941,
		GLASS_TILE_LL2 = 1942, GLASS_TILE_LR2 = 1943,
		GLASS_TILE_LL3 = 1944, GLASS_TILE_LR3 = 1945,

        ICE_CUBE_BLOCK = 1933,
		BOSS4_STALACTITE = 650,
		HEART = 281,

		FLOWING_RIGHT1 = 1167, FLOWING_RIGHT2 = 1168,
		FLOWING_LEFT1 = 1558, FLOWING_LEFT2 = 1559,
		FLOWING_DOWN1 = 1296, FLOWING_DOWN2 = 1686,

		WATER1 = 141, WATER2 = 142, WATER3 = 528,

		/// <summary>
		/// V2 and V3 are 100 and 101, and likewise after V4, V7 and V10; the four rows start 128
		/// apart, at 99, 227, 355 and 483.
		/// </summary>
		V1 = 99, V2, V3,
		V4 = 227, V5, V6,
		V7 = 355, V8, V9,
		V10 = 483, V11, V12,

		/// <summary>
		/// DAMAGE_SPIKE1 shares 650 with LAST_STAGE_SPIKE and BOSS4_STALACTITE, and DAMAGE_SPIKE4
		/// shares 655 with STALACTITE; such aliases compare equal and ToString may pick any of
		/// them.
		/// </summary>
		DAMAGE_SPIKE1 = 650, DAMAGE_SPIKE2 = 651,
		DAMAGE_SPIKE3 = 653, DAMAGE_SPIKE4 = 655,

		BLUE_DOOR_UL = 665,BLUE_DOOR_UR = 666,
		BLUE_DOOR_LL = 777,BLUE_DOOR_LR = 778,

		BLUE_DOOR_CLEAR_UL = 5747, BLUE_DOOR_CLEAR_UR = 5748,
		BLUE_DOOR_CLEAR_LL = 5875, BLUE_DOOR_CLEAR_LR = 5876,

		RED_DOOR_UL = 385, RED_DOOR_UR = 386,
		RED_DOOR_LL = 401, RED_DOOR_LR = 402,

		RED_WATER_1 = 2713, RED_WATER_2 = 2714, RED_WATER_3 = 2715,

		DYING_DOPPELGANGER = 888,

    }
}
