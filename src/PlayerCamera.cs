/*
 * Follows the player car each frame, holding the camera at the car's x and z plus a fixed offset
 * and adding random jitter while a shake timer runs. Its field of view eases toward one of three
 * targets, depending on whether the player is accelerating, braking or neither. Shake restarts the
 * timer, and ResetZ moves the camera back by the same depth ObjectController.ResetZ uses, so the
 * view stays in step with the objects.
 */
using UnityEngine;

namespace Telolet {
	public class PlayerCamera : MonoBehaviour {
		private float shakeTime;    //< 흔들림 처리 타이머
		public CurvedCamera curvedCamera;
		public Player player;       //< 추종할 차량
		public Vector3 offset;      //< 기본 카메라 좌표
		public float factor;        //< 보간 처리 배율

		/*************************************************************************
		 * 카메라 처리
		 * - 플레이어 포지션을 기준으로 보간
		 * - 접근으로 인한 FOV 변화 처리
		 * - 흔들림
		 *************************************************************************/
		private void Update()
		{
			Vector3 shake = Vector3.zero;
			if(shakeTime > 0) {
				// Vector3 with two arguments leaves z at 0, so the shake jitters the camera
				// sideways and vertically but never along the road.
				shake = new Vector3(Random.Range(-Global.PlayerShakeMagnitude, Global.PlayerShakeMagnitude), Random.Range(-Global.PlayerShakeMagnitude, Global.PlayerShakeMagnitude));
				shakeTime -= Time.deltaTime;
			}

			// Height comes from offset.y alone, so the camera does not follow the car's jumps or
			// bumps.
			Vector3 to = new Vector3(player.transform.position.x + offset.x, offset.y, player.transform.position.z + offset.z) + shake;
			transform.position = to;

			if(player.isAccelerating) {
				curvedCamera.FOV = Mathf.Lerp(curvedCamera.FOV, Global.PlayerFOVAccelerate, Time.deltaTime * Global.PlayerFOVAccelerateFactor);
			}
			else if(player.isBraking) {
				curvedCamera.FOV = Mathf.Lerp(curvedCamera.FOV, Global.PlayerFOVBrake, Time.deltaTime * Global.PlayerFOVBrakeFactor);
			}
			else {
				// Below the idle FOV the value rises at the plain deltaTime rate, and above it the
				// value falls at the idle factor rate.
				curvedCamera.FOV = Mathf.Lerp(curvedCamera.FOV, Global.PlayerFOVIdle, curvedCamera.FOV < Global.PlayerFOVIdle ? Time.deltaTime : Time.deltaTime * Global.PlayerFOVIdleFactor);
			}
		}

		/*************************************************************************
		 * Z 좌표 리셋
		 * 카메라의 Z 좌표를 3000만큼 되돌림
		 *************************************************************************/
		public void ResetZ()
		{
			// Call this together with the objects' ResetZ so the camera keeps the same offset from
			// the car.
			transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - Global.PlayerMaxDepth);
		}

		/*************************************************************************
		 * 카메라 흔들림 구동
		 *************************************************************************/
		public void Shake()
		{
			shakeTime = Global.PlayerShakeDuration;
		}
	}
}
