/*
 * Gives each frame an id equal to its position, since no member has an explicit value: _0 is 0 and
 * Coin6 is 306. The trailing number comments record ids, and the King, Queen and Princess sets use
 * matching 51-member blocks starting at 1, 52 and 103.
 */
namespace CurseOfTheCrescentIsleDX.GraphicsProcessing
{
	//This enum is for different individual frames in the rectangle for color arrays file or animations.
	//You need to add values to the enum to match the lines in the file.
	//It's basically an ID for the rectangles in the file.
	public enum FrameType
	{
		/// <summary>
		/// Holds 0 so that KingWalk1 starts at 1.
		/// </summary>
		_0,
		/// <summary>
		/// Adding or removing any member shifts every later id by one and leaves the count comments
		/// below stale.
		/// </summary>
		KingWalk1, KingWalk2, KingWalk3, KingWalk4, KingWalk5, KingWalk6, KingWalk7, //7
		KingRun1, KingRun2, KingRun3, KingRun4, KingRun5, KingRun6, KingRun7, //14
		KingJump1, KingJump2, KingJump3, KingJump4, KingJump5, KingJump6, KingJump7, KingJump8, //22
		KingCarry1, KingCarry2, KingCarry3, KingCarry4, KingCarry5, KingCarry6, KingCarry7, //29
		KingCarryJump1, KingCarryJump2, KingCarryJump3, KingCarryJump4, KingCarryJump5, KingCarryJump6, KingCarryJump7, KingCarryJump8, //37
		KingRide1, KingRide2, KingRide3, //40
		KingRideJump1, KingRideJump2, KingRideJump3, //43
		KingPickup1, KingPickup2, KingPickup3, KingPickup4, KingPickup5, KingPickup6, //49
		KingClimb1, KingClimb2, //51
		/// <summary>
		/// Queen frames repeat the King layout 51 ids later: KingJump1 is 15 and QueenJump1 is 66.
		/// </summary>
		QueenWalk1, QueenWalk2, QueenWalk3, QueenWalk4, QueenWalk5, QueenWalk6, QueenWalk7, //58
		QueenRun1, QueenRun2, QueenRun3, QueenRun4, QueenRun5, QueenRun6, QueenRun7, //65
		QueenJump1, QueenJump2, QueenJump3, QueenJump4, QueenJump5, QueenJump6, QueenJump7, QueenJump8, //73
		QueenCarry1, QueenCarry2, QueenCarry3, QueenCarry4, QueenCarry5, QueenCarry6, QueenCarry7, //80
		QueenCarryJump1, QueenCarryJump2, QueenCarryJump3, QueenCarryJump4, QueenCarryJump5, QueenCarryJump6, QueenCarryJump7, QueenCarryJump8, //88
		QueenRide1, QueenRide2, QueenRide3, //91
		QueenRideJump1, QueenRideJump2, QueenRideJump3, //94
		QueenPickup1, QueenPickup2, QueenPickup3, QueenPickup4, QueenPickup5, QueenPickup6, //100
		QueenClimb1, QueenClimb2, //102
		/// <summary>
		/// Princess frames sit 102 after the matching King frame, so PrincessJump1 is 117.
		/// </summary>
		PrincessWalk1, PrincessWalk2, PrincessWalk3, PrincessWalk4, PrincessWalk5, PrincessWalk6, PrincessWalk7, //109
		PrincessRun1, PrincessRun2, PrincessRun3, PrincessRun4, PrincessRun5, PrincessRun6, PrincessRun7, //116
		PrincessJump1, PrincessJump2, PrincessJump3, PrincessJump4, PrincessJump5, PrincessJump6, PrincessJump7, PrincessJump8, //124
		PrincessCarry1, PrincessCarry2, PrincessCarry3, PrincessCarry4, PrincessCarry5, PrincessCarry6, PrincessCarry7, //131
		PrincessCarryJump1, PrincessCarryJump2, PrincessCarryJump3, PrincessCarryJump4, PrincessCarryJump5, PrincessCarryJump6, PrincessCarryJump7, PrincessCarryJump8, //139
		PrincessRide1, PrincessRide2, PrincessRide3, //142
		PrincessRideJump1, PrincessRideJump2, PrincessRideJump3, //145
		PrincessPickup1, PrincessPickup2, PrincessPickup3, PrincessPickup4, PrincessPickup5, PrincessPickup6, //151
		PrincessClimb1, PrincessClimb2, //153
		IsleTest, IsleTestShadow, IsleTestShadowBottom, //156
		/// <summary>
		/// Background1 to Background11 are 157 to 167, and their six reflections follow at 168 to
		/// 173.
		/// </summary>
		Background1, Background2, Background3, Background4, Background5, //161
		Background6, Background7, Background8, Background9, Background10, Background11, //167
		Background1Reflection, Background2Reflection, Background3Reflection, //170
		Background4Reflection, Background5Reflection, Background6Reflection, //173
		Cutscene1, Cutscene2, Cutscene3, Cutscene4, Cutscene5, //178
		Cutscene6, Cutscene7, Cutscene8, Cutscene9, //182
		CutsceneEnd1, CutsceneEnd2, CutsceneEnd3, CutsceneEnd4, CutsceneEnd5, //187
		Logo, TitleScreen, TitleWater, TitleScreenWater, //191
		SpitRock1,SpitRock2,SpitRock3, //194
		BOSS1, Boss1Chin, //196
		Boss1Eye1, Boss1Eye2, Boss1Eye3, Boss1Eye4, Boss1Eye5, Boss1Eye6, //202
		/// <summary>
		/// The names match the EntityType values of STALACTITE_LEFT and STALACTITE_RIGHT, but the
		/// frame ids are 203 and 204.
		/// </summary>
		_16379, _16378,  //204
		DialogueBox, WhiteBox, //206
		_16375, //207
		Boss3Eye1, Boss3Eye2, Boss3Eye3, //210
		/// <summary>
		/// _16372 and _16371 are 211 and 212; only the names carry the EntityType petal ids.
		/// </summary>
		_16372, _16371, // pink petals and tan petals(used in cutscene)
		Moon, Cloud, //214
		Adam, //215
		BanjoMike1, BanjoMike2, BanjoMike3, BanjoMike4, //219
		Parish, //220
		RedGirl, //221
		Pebble1, Pebble2, Pebble3, Pebble4, //225
		Toastyfrog, //226
		/// <summary>
		/// Boss2 state and shot frames run from 227 to 243, with two or three frames for each state
		/// or shot.
		/// </summary>
		Boss2State1_1, Boss2State1_2, Boss2State1_3, //229
		Boss2State2_1, Boss2State2_2, //231
		Boss2State3_1, Boss2State3_2, Boss2State3_3, //234
		Boss2State4_1, Boss2State4_2, Boss2State4_3, //237
		Boss2Shot1_1, Boss2Shot1_2, //239
		Boss2Shot2_1, Boss2Shot2_2, //241
		Boss2Shot3_1, Boss2Shot3_2, //243
		/// <summary>
		/// Its id is 244; the suffix matches EntityType.VISHNU_VARAHA.
		/// </summary>
		_996, //This is a vishnu varaha
		GhostMan1, GhostMan2, GhostMan3, GhostMan4, //248
		GhostWoman1, GhostWoman2, GhostWoman3, GhostWoman4, //252
		_800, _799, _797, _798, //256
		_1052, _1053, _1054, //259
		_906, //FrameI 260
		/// <summary>
		/// Carries no count comment; it is 261, between _906 and _2207.
		/// </summary>
		_2190, 
		/// <summary>
		/// FrameI comments on this and some later lines give the first id on the line, while most
		/// other count comments give the last.
		/// </summary>
		_2207, _2208, //FrameI 262
		_2831,_3087, //FrameI 264
		Rain1, Rain2, //FrameI 266
		WarlockFlesh1, WarlockFlesh2, WarlockFlesh3, //270
		ShieldDis1, //271
		/// <summary>
		/// These are 272, 273 and 274.
		/// </summary>
		_1281, _667, _2579, //Vishnu (Matsya,Kurma, Buffalodemon)
		BuffaloHadoken1,BuffaloHadoken2, //276
		BuffaloArmless, BuffaloArmlessLegless, //278
		BuffaloHead, BuffaloHeadOpen, // FrameI 279
		BuffaloHeadSkullOpen, BuffaloHeadSkull, // FrameI 281
		_2069, _2326, _2841, //Buffalo demon attacks
		/// <summary>
		/// _256 is 286 and _7829 is 287.
		/// </summary>
		_256, _7829, //256 is frame for tower.
		Explosion1, Explosion2, Explosion3, Explosion4, Explosion5, Explosion6, //293
		Splash1, Splash2, Splash3, Splash4, Splash5, //298
		_77777, //GOD_PELLET frame
		CursorVine, //Used in cast demo end.
		/// <summary>
		/// Coin6 ends the enum at 306, so a frame appended after it becomes 307.
		/// </summary>
		Coin1, Coin2, Coin3, Coin4, Coin5, Coin6, //306
	}
}
