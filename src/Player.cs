using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telolet;
using Five.UI;

namespace Telolet {
	public class Player : MonoBehaviour {
		/// <summary>
		/// Five lanes, each 3 units apart. Lane -2 sits at x = -6 and lane 2 at x = 6.
		/// </summary>
		private int path;					//< 현재 위치한 길(-2 ~ 2)
		private float changePath;           //< 길을 변경할 때 부드러운 효과를 유도하기 위한 타이머
		private Coroutine slowMotionCoroutine;  //< 현재 실행중인 슬로우 모션 코루틴 참조
		private float accelerate;			//< 가속 타이머
		private float brake;				//< 감속 타이머
		private TeloletArea currentTeloletArea;     //< 현재 참조하고 있는 텔로렛 영역
		/// <summary>
		/// A separate heavy rigidbody with enlarged box colliders that shoves traffic aside while
		/// invincibility lasts. A null value means the player is not invincible.
		/// </summary>
		private Rigidbody invincible;       //< 텔로렛 구간에 진입했을 때 생성되는 무적 상태를 처리하기 위해 사용하는 rigidbody
		private float invincibleTime;       //< 무적 상태 타이머
		private BoxCollider[] boxColliders; //< 모든 box collider의 snapshot
		private Dictionary<BoxCollider, Vector3> boxColliderSizes; //< 초기화에 활용할 collider 크기 dictionary
		private WheelCollider[] wheelColliders; //< 모든 wheel collider의 snapshot
		private MeshRenderer[] renderers;   //< 모든 meshrenderer의 snapshot
		private bool finished;              //< 차량이 운행을 종료했는지 여부
		private bool gameFinishCalled;      //< 게임 완료 메소드를 호출했는지 여부
		private float finishedTime;         //< 운행 완료 후 대기시간
		private float airTimeCounter;		//< 차량이 공중에 떠 있을 때 코인을 지급하는 타이머
		/// <summary>
		/// Counts seconds of side-wheelie and pays one coin for every 0.5 seconds.
		/// </summary>
		private float sideWheelieCounter;   //< 차량이 측면 윌리 상태일 때 코인을 지급하는 keylock
		private Dictionary<MeshRenderer, Color> defaultMaterialColors; //< 텔로렛 구간 통과에 따른 색상 변경을 원래대로 돌려놓기 위한 색상 snapshot
		private Dictionary<Vehicle, float> resistedVehicles;	//< 충돌을 버텨낸 차량들의 리스트
		private float engineLevel;          //< 엔진 레벨
		private float steeringLevel;        //< 조향 레벨
		private float suspensionLevel;      //< 서스펜션 레벨
		private float chasisLevel;          //< 차체 레벨
		private float acceleration;         //< 가속도
		private float maxVelocity;          //< 최대 속도
		private float turnFactor;           //< 길 변경 배율
		private float chasisResistance;     //< 충돌을 버텨낼 수 있는 충격량
		//<-
		public AudioSource audioSource;		//< 소리내기
		public Rigidbody body;				//< 차량에 적용된 rigidbody
		public Vector3 velocity;            //< 목표 속도
		public bool ragdoll;                //< 차량이 차량으로서 기능을 하지 못하는 상태
		public FeverTrail feverTrail;		//< 피버 상태일 때 차체 뒤쪽에 붙는 불 이펙트

		public AudioClip soundAccelerate;   //< 가속 소리
		public AudioClip soundBrake;        //< 감속 소리
		public AudioClip[] soundTurns;      //< 길변경 소리
		public AudioClip[] soundHits;       //< 충돌 소리
		public AudioClip soundSlowMotion;   //< 텔로렛 구간 진입 소리
		public AudioClip soundTeloletFailed; //< 텔로렛 구간을 통과하지 못하였을 때 소리

		public bool fever;
		[HideInInspector]
		public ShopData.Bus data;
		[HideInInspector]
		public GameController controller;

		/*************************************************************************
		 * 지속 효과 상태 프로퍼티
		 * 구간 통과에 따라 지급되는 보상의 지속 효과에 따라
		 * 차량 자체의 기능을 제한할 때 의존성을 해소하기 위해 사용
		 *************************************************************************/
		public bool isInvincible {
			get {
				return invincible != null;
			}
		}

		public bool willFever {
			get {
				// Fever starts in FixedUpdate once the bar is full and invincibility falls to 1.0
				// seconds or less. This check reports true a little earlier, at 1.833 seconds.
				return controller.feverBar.isCompleted && invincibleTime <= Global.PlayerFeverCountdown;
			}
		}

		public bool willFeverEnded {
			get {
				return fever && invincibleTime <= Global.PlayerFeverReverseCountdown;
			}
		}

		public float willFeverDuration {
			get {
				// Fever resets the timer to 14 when about 1 second remains, so the remaining time
				// above 1 is what carries over.
				return invincibleTime - Global.PlayerFeverEnterThreshold;
			}
		}

		public float feverDuration {
			get {
				return fever == true ? invincibleTime : 0.0f;
			}
		}

		/*************************************************************************
		 * 차량의 그라운드 접촉 상태 프로퍼티
		 *************************************************************************/
		private bool areWheelsGrounded {
			get {
				foreach(WheelCollider wheelCollider in wheelColliders) {
					WheelHit wheelHit;
					if(wheelCollider.GetGroundHit(out wheelHit))
						return true;
				}
				return false;
			}
		}

		public bool isAccelerating {
			get {
				return accelerate > 0;
			}
		}

		public bool isBraking {
			get {
				return brake > 0;
			}
		}

		/*************************************************************************
		 * 차량이 조종 가능한지 여부를 판별하는 프로퍼티
		 *************************************************************************/
		public bool isControllable {
			get {
				// Lane changes, acceleration and braking are blocked inside a horn zone, while
				// airborne, and after a crash.
				return currentTeloletArea == null && areWheelsGrounded == true && ragdoll == false;
			}
		}

		/*************************************************************************
		 * 왼쪽 길로 레인 변경
		 *************************************************************************/
		public void MoveLeft()
		{
			if(isControllable == false) {
				return;
			}

			if(path > Global.RoadPathMin) {
				--path;
				// Starts a 0.5-second window in which FixedUpdate applies the stronger yaw and
				// roll steering.
				changePath = Global.PlayerTurnDuration;
				audioSource.PlayOneShot(soundTurns[UnityEngine.Random.Range(0, soundTurns.Length)]);
			}
		}

		/*************************************************************************
		 * 오른쪽 길로 레인 변경
		 *************************************************************************/
		public void MoveRight()
		{
			if(isControllable == false) {
				return;
			}

			if(path < Global.RoadPathMax) {
				++path;
				changePath = Global.PlayerTurnDuration;
				audioSource.PlayOneShot(soundTurns[UnityEngine.Random.Range(0, soundTurns.Length)]);
			}
		}

		/*************************************************************************
		 * 가속
		 *************************************************************************/
		public void Accelerate()
		{
			if(isControllable == false) {
				return;
			}

			// Acceleration and braking cancel each other. Each runs for 0.5 seconds of Update
			// time.
			accelerate = Global.PlayerAccelerateDuration;
			brake = 0;
			audioSource.PlayOneShot(soundAccelerate);
		}

		/*************************************************************************
		 * 감속
		 *************************************************************************/
		public void Brake()
		{
			if(isControllable == false) {
				return;
			}

			brake = Global.PlayerBrakeDuration;
			accelerate = 0;
			audioSource.PlayOneShot(soundBrake);
		}

		/*************************************************************************
		 * 무적 상태 종료
		 *************************************************************************/
		public void CancelInvincible()
		{
			// Leaves a tiny positive value so the next FixedUpdate still runs its expiry branch.
			// That branch destroys the invincible body and restores the colliders.
			invincibleTime = 0.0001f;
		}

		/*************************************************************************
		 * 차량 파괴
		 *************************************************************************/
		public void Ragdoll()
		{
			ragdoll = true;

			// 무적 상태를 부수는 모든 조건에
			// 피버를 부수도록 만들었기 때문에
			// 무적 상태를 부수면 피버도 부서짐
			if(invincibleTime > 0) { 
				CancelInvincible();
				if(fever == true)
					fever = false;
				// A full bar waiting for the fever is spent too, so the expiry step starts none.
				else if(controller.feverBar.isCompleted == true)
					controller.feverBar.Consume();
			}
		}

		/*************************************************************************
		 * 차량 초기화
		 *************************************************************************/
		private void Start()
		{
			engineLevel = data.engine + Global.instance.GetUpgrade(data.id, Global.UpgradeType.Engine);
			steeringLevel = data.steering + Global.instance.GetUpgrade(data.id, Global.UpgradeType.Steering);
			suspensionLevel = data.suspension + Global.instance.GetUpgrade(data.id, Global.UpgradeType.Suspension);
			chasisLevel = data.chasis + Global.instance.GetUpgrade(data.id, Global.UpgradeType.Chasis);

			// 각 레벨에 따른 스펙 초기화
			maxVelocity = Global.PlayerMaxVelocity + Global.PlayerEngineVelocityFactor * engineLevel;
			acceleration = Global.PlayerAccelerateVelocity + Global.PlayerEngineAccelerateFactor * engineLevel;
			turnFactor = Global.PlayerTurnFactor + Global.PlayerSteeringFactor * steeringLevel;
			// An impact below this impulse is absorbed rather than fatal. Chassis level 2 gives
			// 1500.
			chasisResistance = Global.PlayerChasisResistanceFactor * chasisLevel;

			// collider 정보 백업
			boxColliders = this.GetComponentsInChildren<BoxCollider>();
			boxColliderSizes = new Dictionary<BoxCollider, Vector3>();
			foreach(BoxCollider item in boxColliders) {
				boxColliderSizes[item] = item.size;
			}

			// 물리 정보 초기화
			body.mass = Global.PlayerMassBase + chasisLevel * Global.PlayerMassChasisFactor;
			body.drag = Global.PlayerRigidBodyDrag;
			body.angularDrag = Global.PlayerRigidBodyAngularDrag;

			float suspensionSpring = Global.PlayerWheelSpringBase + Global.PlayerSuspensionSpringFactor * suspensionLevel;
			float suspensionDamper = Global.PlayerWheelDamperBase + Global.PlayerSuspensionDamperFactor * suspensionLevel;

			wheelColliders = this.GetComponentsInChildren<WheelCollider>();
			foreach(WheelCollider item in wheelColliders) {
				item.suspensionSpring = new JointSpring {
					spring = suspensionSpring, damper = suspensionDamper,
					targetPosition = 0.5f
				};
			}

			// meshrenderer 및 mesh 색상 초기화
			renderers = this.GetComponentsInChildren<MeshRenderer>();
			defaultMaterialColors = new Dictionary<MeshRenderer, Color>();
			foreach(MeshRenderer renderer in renderers) {
				// The material's original colour is recorded so the random invincibility tint can
				// be multiplied onto it and later reverted.
				defaultMaterialColors[renderer] = renderer.sharedMaterial.color;
			}

			// 충돌을 버텨낸 차량 목록 생성
			resistedVehicles = new Dictionary<Vehicle, float>();
		}

		private void Update()
		{
			// 차량이 파괴된 상태면 연기 이펙트 생성
			if(ragdoll == true) {
				controller.EmitCrashSmoke(transform.position + transform.up * 0.75f);
			}

			// 가속 처리
			if(accelerate > 0) {
				velocity += Vector3.forward * acceleration * Time.deltaTime;

				if(velocity.z > maxVelocity) {
					velocity = new Vector3(velocity.x, velocity.y, maxVelocity);
				}

				accelerate -= Time.deltaTime;
			}
			// 감속 처리
			else if(brake > 0) {
				velocity += Vector3.back * Global.PlayerBrakeVelocity * Time.deltaTime;
				// Braking never drops forward speed below 15.
				velocity = Vector3.Max(new Vector3(0, 0, Global.PlayerMinVelocityMagnitude), velocity);
				brake -= Time.deltaTime;
			}
			// 기본 값으로 속도 회귀하는 로직
			else {
				float toZ = Global.PlayerIdleVelocity;

				// 게임 시작 전에는 25.0 속도로 회귀함
				if(controller.started == false) {
					toZ = Global.PlayerPreGameVelocity;
				}

				Vector3 to = new Vector3(body.velocity.x, body.velocity.y, toZ);
				// With no input, speed drifts toward 45, or 25 before the game starts, at a rate
				// of 0.33 per second.
				velocity = Vector3.Lerp(velocity, to, Time.deltaTime * Global.PlayerIdleFactor);
			}

			// 공중에 뜨면 공중 누적 코인 지급 로직
			Bounds bounds = new Bounds(transform.position, Vector3.one);
			foreach(MeshRenderer mesh in renderers) {
				bounds.Encapsulate(mesh.bounds);
			}

			// The bus counts as airborne when its lowest rendered point is more than 0.5 above the
			// ground. Any remainder past 0.5 seconds carries into the next coin.
			if(bounds.min.y > Global.PlayerAirTimeThresholdY) {
				controller.UpdateAirTime(Time.deltaTime);
				airTimeCounter += Time.deltaTime;
				if(airTimeCounter >= Global.CoinActionDelay) {
					controller.CollectCoin();		// 0.5 초마다 코인 지급
					airTimeCounter -= Global.CoinActionDelay;
				}
			}
			// 윌리중이면 윌리 누적 코인 지급 로직
			else if(Vector3.Dot(transform.up, Vector3.down) > Global.PlayerSideWheelieThreshold && ragdoll == false) {
				controller.UpdateSideWheelie(Time.deltaTime);
				sideWheelieCounter += Time.deltaTime;
				if(sideWheelieCounter >= Global.CoinActionDelay) {
					controller.CollectCoin();		// 0.5 초마다 코인 지급
					sideWheelieCounter -= Global.CoinActionDelay;
				}
			}
			else {
				airTimeCounter = 0.0f;
				sideWheelieCounter = 0.0f;
			}

			// 땅에 닿아있지만 컨트롤 상태가 아니라면 ragdoll 처리함
			if(bounds.min.y < Global.PlayerAirTimeThresholdY && Vector3.Dot(transform.up, Vector3.down) >= 0 && ragdoll == false) {
				Ragdoll();
			}

			// 텔로렛 구간이 인식되어 있는데 더 이상 구간이 아닌 상태가 되었다면
			// 강제로 exit trigger 메소드 호출
			// 텔로렛 구간 통과 중 구조물을 파괴한다거나 할 경우 사용되는 객체 주기에 따른
			// 버그 방지용 로직
			if(currentTeloletArea != null) {
				// Forces the exit path when the zone ends or the bus crashes without leaving the
				// trigger, so slow motion always unwinds.
				if(currentTeloletArea.isFinished == true || ragdoll == true) {
					this.OnTriggerExit(currentTeloletArea.trigger);
				}
			}
		}

		private void FixedUpdate()
		{
			if(ragdoll == true) {
				// 차량이 파괴된 상태는 물리를 전부 직접 처리함
				if(body.velocity.y > 5.0f) {		// 날아올라가는 속도 제한
					// Caps upward launch speed after a crash at 5.
					body.velocity = new Vector3(body.velocity.x, 5.0f, body.velocity.z);
				}

				if(slowMotionCoroutine != null) {
					StopCoroutine(slowMotionCoroutine);
					slowMotionCoroutine = null;
				}

				// A crash cancels slow motion immediately.
				Time.timeScale = 1.0f;
				float magnitude = body.velocity.magnitude;

				if(magnitude < 1.5f) {	// 속도가 충분히 느려지면 finished 처리
					if(finished == false) {
						// Waits 2 seconds after the wreck settles before asking for a revive.
						// gameFinishCalled limits that request to once.
						finishedTime = 2.0f;
						finished = true;
					}
				}
				else if(magnitude < Global.PlayerRagdollBrakeMinVelocity) { // 속도가 어느정도 느려지면 정지하려는 힘 적용
					body.velocity = Vector3.Lerp(body.velocity, Vector3.zero, Global.PlayerRagdollBrakeFactor);
				}

				if(finished == true && gameFinishCalled == false) {
					finishedTime -= Time.fixedDeltaTime;
					if(finishedTime <= 0) {
						if(controller.AskRevive() == false) {
							controller.Quit();
						}
						gameFinishCalled = true;
					}
				}
			}
			else if(areWheelsGrounded || invincible != null) {
				// 차량의 접지 상태에 따라 물리 처리
				body.velocity = new Vector3(body.velocity.x, body.velocity.y, velocity.z);

				// 차량의 전환 애니메이션 처리를 위해 보간 처리함
				float to = path * Global.RoadPathWidth;
				// Lateral speed is proportional to the distance from the lane centre, which makes
				// a lane change ease in. A higher turnFactor closes the gap faster.
				float x_diff = to - body.position.x;
				body.velocity = new Vector3(x_diff * turnFactor, body.velocity.y, body.velocity.z);

				float targetRoll = Mathf.Clamp(x_diff * Global.PlayerTurnMaxDegree, -Global.PlayerTurnMaxDegree, Global.PlayerTurnMaxDegree);
				float currentYaw = body.rotation.eulerAngles.y;
				// Maps Euler angles from 0..360 into -180..180 so the yaw difference keeps its
				// sign.
				if(currentYaw > 180.0f) {
					currentYaw = (currentYaw % 360.0f) - 360.0f;
				}
				float currentRoll = body.rotation.eulerAngles.z;
				if(currentRoll > 180.0f) {
					currentRoll = (currentRoll % 360.0f) - 360.0f;
				}
				float yawDiff = targetRoll - currentYaw;
				float rollMaintain = 0.0f;
				if(changePath <= 0.0f) {
					rollMaintain = body.angularVelocity.z;
					body.angularVelocity = new Vector3(body.angularVelocity.x, yawDiff * Global.PlayerTurnRotateFactor, rollMaintain);
				}
				else {
					rollMaintain = body.angularVelocity.z * Global.PlayerTurnAngularVelocityFactor + yawDiff;
					body.angularVelocity = new Vector3(body.angularVelocity.x, yawDiff, rollMaintain) * Global.PlayerTurnRotateFactor;
					changePath -= Time.fixedDeltaTime;
				}

				// 차량의 타이어 그라운드 접촉 상태에 따라
				// 연기 이펙트 생성 처리
				for(int i = 0; i < wheelColliders.Length; ++i) {
					WheelCollider wheelCollider = wheelColliders[i];
					WheelHit wheelHit;
					if(wheelCollider.GetGroundHit(out wheelHit)) {
						// Smoke appears only when a grounded wheel slips sideways by more than 0.1
						// in either direction.
						if(wheelHit.sidewaysSlip < -Global.RoadSideSlipThreshold || wheelHit.sidewaysSlip > Global.RoadSideSlipThreshold) {
							controller.EmitSmoke(wheelCollider.transform, 1);
						}
					}
				}
			}

			// 무적 시간 충전 중일 때
			if(invincibleTime > 0) {
				bool defaultColorize = true;
				Color colorize = Color.white;

				invincibleTime -= Time.fixedDeltaTime;

				// 피버가 충전되고 무적이 1초 이내로 남았을 때
				if(controller.feverBar.isCompleted == true && invincibleTime <= Global.PlayerFeverEnterThreshold) {
					// A full bar converts the last second of invincibility into 14 seconds of
					// fever and consumes the bar.
					invincibleTime = Global.PlayerFeverInvincibleDuration;
					controller.feverBar.Consume();
					fever = true;
					feverTrail.gameObject.SetActive(true);
				}

				// 피버 중일 때
				if(fever == true) {
					accelerate = Global.PlayerAccelerateDuration;

					if(invincibleTime <= 0) {
						fever = false;
						feverTrail.gameObject.SetActive(false);
						controller.feverBar.value = 0;
						// When fever ends, 3 more seconds of plain invincibility follow, so the
						// bus is not exposed at once.
						invincibleTime = Global.PlayerFeverInvincibleExtendDuration;
					}
				}

				// 무적 시간이 끝났을 때
				if(invincibleTime <= 0) {
					if(invincible != null) {
						GameObject.Destroy(invincible.gameObject);
					}
					invincible = null;
					RestoreCollisions();
				}
				// 텔로렛 구간이 아닐 때에 한해 색상을 변경하고 콜라이더를 조정한다
				else if(currentTeloletArea == null) {
					defaultColorize = false;

					// 무적 시간 중 무지개빛 테마로 색상 변경
					switch(Random.Range(0, 4)) {
						case 0: colorize = Color.red; break;
						case 1: colorize = Color.green; break;
						case 2: colorize = Color.blue; break;
						case 3: colorize = Color.yellow; break;
					}

					// Shrunken colliders let the invincible proxy body take the hits instead of
					// the bus.
					ShrinkCollisions();
				}

				foreach(MeshRenderer mesh in renderers) {
					if(defaultColorize == true) {
						// Writing to sharedMaterial changes every renderer that uses the same
						// material, so the original colour must be written back.
						mesh.sharedMaterial.color = defaultMaterialColors[mesh];
					}
					else {
						mesh.sharedMaterial.color = defaultMaterialColors[mesh] * colorize;
					}
				}
			}

			// 무적 상태일 때 속도, 적용 회전의 일부를 강제 조정한다
			if(invincible != null) {
				if(body.velocity.y > 0) {
					// While invincible the bus cannot rise. Height is clamped to 0 and only yaw is
					// kept.
					body.velocity = new Vector3(body.velocity.x, 0, velocity.z);
				}

				if(transform.position.y > 0) {
					transform.position = new Vector3(transform.position.x, 0, transform.position.z);
				}
				else {
					transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
				}
				body.angularVelocity = new Vector3(0, body.angularVelocity.y, 0);
				transform.rotation = Quaternion.Euler(new Vector3(0, transform.rotation.eulerAngles.y, 0));

				// 무적 객체 정보 갱신
				invincible.position = transform.position;
				invincible.rotation = transform.rotation;
				invincible.velocity = body.velocity;
				invincible.angularVelocity = body.angularVelocity;
			}
		}

		/*************************************************************************
		 * 충돌 판정 영역 축소
		 *************************************************************************/
		private void ShrinkCollisions()
		{
			foreach(BoxCollider item in boxColliders) {
				Vector3 size = boxColliderSizes[item];
				// Example: a box of 2×2×4 shrinks to 0.5×1×1.
				item.size = new Vector3(size.x * 0.25f, size.y * 0.5f, size.z * 0.25f);
			}
			foreach(WheelCollider item in wheelColliders) {
				switch(item.gameObject.name) { 
					// Wheel names must match exactly; any other wheel keeps its centre.
					case "FWR" : item.center = new Vector3(-0.3f, 0.0f, -0.3f); break;
					case "FWL" : item.center = new Vector3(0.3f, 0.0f, -0.3f); break;
					case "RWR" : item.center = new Vector3(-0.3f, 0.0f, 0.3f); break;
					case "RWL" : item.center = new Vector3(0.3f, 0.0f, 0.3f); break;
				}
			}
		}

		/*************************************************************************
		 * 충돌 판정 영역 초기화
		 *************************************************************************/
		private void RestoreCollisions()
		{
			foreach(BoxCollider item in boxColliders) {
				item.size = boxColliderSizes[item];
			}
			foreach(WheelCollider item in wheelColliders) {
				item.center = Vector3.zero;
			}
		}

		/*************************************************************************
		 * 충돌 사운드 재생
		 *************************************************************************/
		public void PlayHitSound()
		{
			audioSource.PlayOneShot(soundHits[UnityEngine.Random.Range(0, soundHits.Length)]);
		}

		/*************************************************************************
		 * 차량의 충돌 처리
		 *************************************************************************/
		private void OnCollisionEnter(Collision collision)
		{
			if(collision.gameObject == null) {
				return;
			}

			// 차량과 충돌한 객체 추척 - 충돌 시 카메라 흔들림 처리를 위해 사용
			bool required = false;

			if(collision.gameObject.CompareTag(Global.TagObstacle)) {
				required = true;
			}
			else if(collision.gameObject.CompareTag(Global.TagRoad)) {
				required = true;
				if(!invincible && collision.gameObject.name == Global.NameGround) {
					Ragdoll();
				}
			}
			else if(collision.gameObject.CompareTag(Global.TagVehicle)) {
				required = true;
				if(!invincible) {
					// Impacts below the chassis resistance are absorbed. The bus is pinned on z
					// and the other vehicle is eliminated if it was slower.
					if(collision.impulse.magnitude < chasisResistance) {
						body.freezeRotation = true;
						body.constraints = RigidbodyConstraints.FreezePositionZ;
						// 플레이어가 찬 차량
						Vehicle from = collision.gameObject.GetComponent<Vehicle>();

						// 플레이어가 주행 가능한 상태일 때
						if(ragdoll == false && areWheelsGrounded) {
							// 차량과 플레이어의 속도 비교
							if(body.velocity.magnitude > from.body.velocity.magnitude) {
								from.Eliminate();
							}
						}
						// Starts a contact timer for that vehicle. OnCollisionStay releases the
						// pin after 1.25 seconds.
						resistedVehicles[from] = 0.0f;
					}
				}
			}

			if(required == true) {
				// Sound and camera shake fire only for impulses above 500.
				if(collision.impulse.magnitude > Global.AudioHitThreshold) {
					PlayHitSound();
					controller.playerCamera.Shake();
				}
			}
		}

		private void OnCollisionStay(Collision collision)
		{
			if(collision.gameObject.CompareTag(Global.TagVehicle)) {
				// 플레이어가 찬 차량
				Vehicle from = collision.gameObject.GetComponent<Vehicle>();

				if(resistedVehicles.ContainsKey(from)) {
					resistedVehicles[from] += Time.fixedDeltaTime;
					body.freezeRotation = true;
					body.constraints = RigidbodyConstraints.FreezePositionZ;
					// 1.25초 이상 차량과 충돌해있으면 차량을 더 이상 관리하지 않도록 함
					if(resistedVehicles[from] > 1.25f) {
						resistedVehicles.Remove(from);
						
						// 더 이상 관리중인 차량이 없으며 무적 상태가 아니라면
						if(invincible == null && resistedVehicles.Count == 0) {
							body.freezeRotation = false;
							body.constraints = RigidbodyConstraints.None;
						}
					}
				}
			}
		}

		private void OnCollisionExit(Collision collision)
		{
			if(collision.gameObject.CompareTag(Global.TagVehicle)) {
				// 플레이어가 찬 차량
				Vehicle from = collision.gameObject.GetComponent<Vehicle>();
				resistedVehicles.Remove(from);
				
				// 더 이상 관리중인 차량이 없으며 무적 상태가 아니라면
				if(invincible == null && resistedVehicles.Count == 0) {
					body.freezeRotation = false;
					body.constraints = RigidbodyConstraints.None;
				}
			}
		}

		/*************************************************************************
		 * 슬로우 모션 진입에 따른 시간 처리
		 *************************************************************************/
		private IEnumerator EnterSlowMotionCoroutine()
		{
			if(invincible == null) {	// 무적 객체가 없으면 생성
				invincible = new GameObject("Invincible").AddComponent<Rigidbody>();
				invincible.mass = 8000.0f;
				invincible.useGravity = false;
				invincible.collisionDetectionMode = CollisionDetectionMode.Continuous;
				// Requires a layer named "Invincible"; NameToLayer returns -1 when the name is
				// unknown.
				invincible.gameObject.layer = LayerMask.NameToLayer(Global.LayerInvincible);
				invincible.tag = Global.TagInvincible;

				foreach(BoxCollider item in boxColliders) {
					Quaternion rotation = item.transform.localRotation;
					BoxCollider collider = invincible.gameObject.AddComponent<BoxCollider>();
					collider.center = rotation * item.center + item.transform.localPosition;
					// The proxy colliders are 1.5× wider and longer and 2× taller than the bus
					// colliders.
					collider.size = rotation * new Vector3(item.size.x * 1.5f, item.size.y * 2.0f, item.size.z * 1.5f);
				}
			}

			// 무적 상태 지정
			invincibleTime = Global.PlayerInvincibleDuration;
			audioSource.PlayOneShot(soundSlowMotion);
			
			// 시간 진행 0.15배율씩 감소시켜 일정 배율 이하까지 떨어지도록 조정
			AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
			// Drops timeScale by 0.15 each physics step, down to a floor of 0.06. Example: from
			// 1.0, about 7 steps reach the floor.
			while(Time.timeScale > Global.PlayerSlowMotionMagnitude) {
				if(Time.timeScale - Global.PlayerSlowMotionFactor > Global.PlayerSlowMotionMagnitude) {
					Time.timeScale -= Global.PlayerSlowMotionFactor;
				}
				else {
					Time.timeScale = Global.PlayerSlowMotionMagnitude;
				}

				UpdateAudioSources(audioSources, Time.timeScale);
				yield return new WaitForFixedUpdate();
			}

			// 시간 진행 배율 고정용 업데이트
			Time.timeScale = Global.PlayerSlowMotionMagnitude;
			UpdateAudioSources(audioSources, Time.timeScale);
			
			// 슬로우 모션 코루틴이 완료되었음을 표시
			slowMotionCoroutine = null;
		}

		/*************************************************************************
		 * 오디오 톤 조정
		 *************************************************************************/
		private void UpdateAudioSources(AudioSource[] audioSources, float volume)
		{
			// 텔로 사운드 제외하고 모두 조정해버림
			foreach(AudioSource audioSource in audioSources) {
				if(audioSource != this.audioSource
					&& audioSource.tag != Global.TagTelolet
				) {
					// The volume argument is ignored; the current timeScale is used directly. The
					// bus's own source and sources tagged "Telolet" are not changed.
					audioSource.volume = Time.timeScale;
				}
			}
		}

		/*************************************************************************
		 * 슬로우 모션에서 빠져나옴
		 *************************************************************************/
		private IEnumerator ExitSlowMotionCoroutine()
		{
			AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
			while(Time.timeScale < 1.0f) {
				// 일시 정지 상태일 때는 재생하지 않음
				if(controller.isPaused == false) {
					// The ramp back to full speed pauses while the game is paused, so a pause
					// cannot restore full time.
					Time.timeScale += Global.PlayerSlowMotionFactor;
					UpdateAudioSources(audioSources, Time.timeScale);
				}
				yield return new WaitForFixedUpdate();
			}
			Time.timeScale = 1.0f;
			// 현재 존재하는 오디오 소스를 다시 찾아 볼륨 갱신
			audioSources = GameObject.FindObjectsOfType<AudioSource>();
			UpdateAudioSources(audioSources, Time.timeScale);
			slowMotionCoroutine = null;
		}

		/*************************************************************************
		 * 구간 통과 처리
		 *************************************************************************/
		private void OnTriggerEnter(Collider collider)
		{
			if(collider == null) {
				return;
			}

			// 텔로렛 구간
			if(collider.gameObject.CompareTag(Global.TagTelolet)) {
				if(ragdoll == true) {
					return;
				}

				// Only one slow-motion coroutine runs at a time; a new zone replaces the running
				// one.
				if(slowMotionCoroutine != null) {
					StopCoroutine(slowMotionCoroutine);
				}
				slowMotionCoroutine = StartCoroutine(EnterSlowMotionCoroutine());
				currentTeloletArea = collider.GetComponent<TeloletArea>();
				controller.EnterTelolet(currentTeloletArea);
			}
			// 코인
			else if(collider.gameObject.CompareTag(Global.TagCoin)) {
				Coin coin = collider.GetComponent<Coin>();
				// Skips coins that were already collected so a coin is not counted twice.
				if(coin.collected == false) {
					coin.Collect();
				}
			}
		}

		/*************************************************************************
		 * 구간 침범탈퇴 처리
		 *************************************************************************/
		private void OnTriggerExit(Collider collider)
		{
			if(collider == null) {
				return;
			}

			// 텔로렛 구간
			if(collider.gameObject.CompareTag(Global.TagTelolet)) {
				if(slowMotionCoroutine != null) {
					StopCoroutine(slowMotionCoroutine);
				}
				slowMotionCoroutine = StartCoroutine(ExitSlowMotionCoroutine());
				controller.ExitTelolet();
				currentTeloletArea = null;
			}
		}

		/*************************************************************************
		 * 광고를 보고 부활할 때 차량 스냅 (처음 위치로)
		 *************************************************************************/
		public void Revive()
		{
			ragdoll = false;
			fever = false;
			path = 0;
			// Puts the bus back in the centre lane at ground level, keeping its z.
			transform.position = Vector3.forward * transform.position.z;
			transform.rotation = Quaternion.identity;
			finished = false;
			finishedTime = 0;
			gameFinishCalled = false;
			body.velocity = new Vector3(body.velocity.x, body.velocity.y, velocity.z);
			body.angularVelocity = Vector3.zero;
		}
	}
}
