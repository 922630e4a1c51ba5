/*
 * Holds the results of one game as seven SecureScore counters: score, coins, telolets, failed
 * telolets, air time, side wheelies and crashed cars.
 */
using UnityEngine;
using Five.Security;

namespace Telolet {
	/*************************************************************************
	 * 게임의 결과를 저장하는 클래스
	 *************************************************************************/
	public class GameResult {
		public SecureScore score;
		public SecureScore coins;
		public SecureScore telolets;
		public SecureScore failedTelolets;
		public SecureScore airTime;
		public SecureScore sideWheelie;
		public SecureScore carCrashed;

		/*************************************************************************
		 * 생성자 정의
		 *************************************************************************/
		public GameResult()
		{
			// Each counter is created with 0 here, so a new result has no null counters and every
			// total starts from nothing.
			score = new SecureScore(0);
			coins = new SecureScore(0);
			telolets = new SecureScore(0);
			failedTelolets = new SecureScore(0);
			airTime = new SecureScore(0);
			sideWheelie = new SecureScore(0);
			carCrashed = new SecureScore(0);
		}
	}
}
