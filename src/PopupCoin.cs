/*
 * Animates a pooled coin above the player. Recycle resets the timers and scale, stores the
 * controller and runs Update once so the coin shows in place at once. Each frame the coin follows
 * the player's x and z, rises, pulses its scale and deactivates when its life ends.
 */
using UnityEngine;

namespace Telolet {
	public class PopupCoin : ControllableObject {
		private float startLifeTime;    //< 최초 생존 시간
		private float lifeTime;         //< 생존 시간
		private float phase;            //< 애니메이션 스케일 상태
		public GameController controller;   //< 플레이어 위치 참조에 사용하는 게임 컨트롤러

		/*************************************************************************
		 * 객체 풀에서 꺼내옴. 초기화 호출
		 *************************************************************************/
		public void Recycle(GameController controller, float duration)
		{
			phase = 0;
			startLifeTime = lifeTime = duration;
			this.controller = controller;
			transform.localScale = Vector3.one;
			Update();
		}

		/*************************************************************************
		 * 코인 처리 루틴
		 *************************************************************************/
		private void Update()
		{
			Vector3 player = controller.player.transform.position;
			// Height climbs linearly with elapsed life: with a duration of 2 and 0.5 s gone, the
			// coin sits at base + 0.25 × target.
			transform.position = new Vector3(player.x, Global.PopupCoinBaseY + ((startLifeTime - lifeTime) / startLifeTime) * Global.PopupCoinTargetY, player.z);

			// 스케일 애니메이션 처리
			if(phase == 0) {
				if(transform.localScale.x < 1.4f) {
					// Scale grows 10% per frame, so from 1 it passes 1.4 on the fourth frame
					// (1.1^4 ≈ 1.46) and then starts shrinking.
					transform.localScale *= 1.1f;
					if(transform.localScale.x >= 1.4f) {
						phase = 1.0f;
					}
				}
			}
			else if(phase == 1) {
				if(transform.localScale.x > 1.0f) {
					transform.localScale *= 0.8f;
					if(transform.localScale.x < 1.0f) {
						transform.localScale = Vector3.one;
						phase = -1;	// 고정
					}
				}
			}

			// 생존 시간 체크
			lifeTime -= Time.deltaTime;
			if(lifeTime <= 0) {
				gameObject.SetActive(false);
			}
		}
	}
}
