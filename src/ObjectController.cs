using UnityEngine;
using System.Collections.Generic;
using Five.Utility;

namespace Telolet {
	/// <summary>
	/// Pools instances by prefab id. Every spawned object is tracked in actives until it is
	/// recycled.
	/// </summary>
	public class ObjectController<T> where T : ControllableObject {
		private Randomizer<string> randomizer;      //< 생성되는 객체 추적에 사용
		private Dictionary<string, Pool<T>> pools;  //< 객체 재활용을 위한 풀
		private List<T> actives;                    //< 활성화된 모든 객체를 저장하고있음
		public Transform container;                 //< 생성된 객체가 소속될 부모 컨테이너

		/*************************************************************************
		 * 생성자 정의
		 * @container: 객체가 소속될 컨테이너
		 * @descriptors: 생성할 객체 기술자
		 *************************************************************************/
		public ObjectController(Transform container, ObjectDescriptor<T>[] descriptors = null)
		{
			// The shared pool parent is created once, and only in play mode. That keeps
			// editor-time construction from leaving stray objects in the scene.
			if(Global.poolContainer == null && Application.isPlaying == true) {
				Global.poolContainer = new GameObject("Pool Container");
			}

			actives = new List<T>();
			pools = new Dictionary<string, Pool<T>>();
			randomizer = new Randomizer<string>();
			this.container = container;

			// 기술자에 기술된 프리팹에 따라 객체 풀 생성
			if(descriptors != null) {
				for(int i = 0; i < descriptors.Length; ++i) {
					AddDescriptor(descriptors[i]);
				}
			}
		}

		/*************************************************************************
		 * 리소스 해제
		 *************************************************************************/
		public void Dispose()
		{
			// 풀에 소속된 모든 객체 파괴
			foreach(KeyValuePair<string, Pool<T>> pair in pools) {
				pair.Value.Dispose();
			}
		}

		/*************************************************************************
		 * 객체 기술자 추가
		 *************************************************************************/
		public void AddDescriptor(ObjectDescriptor<T> descriptor)
		{
			// The pool key is the prefab's id. Adding a second descriptor with the same id throws,
			// because Dictionary.Add rejects duplicate keys.
			string key = descriptor.prefab.id;
			T prefab = descriptor.prefab;

			pools.Add(key, new Pool<T>(
				() => {
					return GameObject.Instantiate(prefab);
				},
				(T t) => {
					// On take-out the object is activated, parented to the container and added to
					// actives. Recycle undoes all three steps.
					t.gameObject.SetActive(true);
					t.transform.SetParent(container, false);
					actives.Add(t);
				},
				(T t) => {
					t.gameObject.SetActive(false);
					t.transform.SetParent(Global.poolContainer.transform, false);
					actives.Remove(t);
				},
				(T t) => {
					// Destroy skips instances that Unity has already destroyed, such as those lost
					// in a scene teardown.
					if(t != null) {
						GameObject.Destroy(t.gameObject);
					}
				},
				descriptor.initialCount));
			// The weight decides how often NewRandom picks this prefab relative to the other
			// registered prefabs.
			randomizer.AddItem(new Randomizer<string>.Item { data = key, weight = descriptor.weight });
		}

		/*************************************************************************
		 * 풀에 소속된 객체 인스턴스 반환
		 *************************************************************************/
		public T New(string id)
		{
			return pools[id].Get();
		}

		/*************************************************************************
		 * 임의의 객체의 인스턴스 반환
		 *************************************************************************/
		public T NewRandom()
		{
			// Picks a key by weight, then takes an instance from that key's pool.
			return pools[randomizer.Get()].Get();
		}

		/*************************************************************************
		 * 특정 객체 반환
		 *************************************************************************/
		public T Get(int index)
		{
			return actives[index];
		}

		/*************************************************************************
		 * 객체를 재활용한다
		 *************************************************************************/
		public void Recycle(T t)
		{
			// The instance's id must match a registered prefab id, or the lookup throws.
			pools[t.id].Recycle(t);
		}

		/*************************************************************************
		 * Z 좌표를 리셋한다
		 * Z가 너무 커지면 유니티 쉐이더 부동소수점이 버텨내지 못하므로
		 * 차량의 Z 좌표를 리셋하는 메소드
		 *************************************************************************/
		public void ResetZ()
		{
			// Shifts every active object back by 3000 on z. The player and camera ResetZ use the
			// same 3000, so relative positions stay intact.
			for(int i = 0; i < actives.Count; ++i) {
				T t = actives[i];
				t.transform.position =
					new Vector3(t.transform.position.x, t.transform.position.y, t.transform.position.z - Global.PlayerMaxDepth);
			}
		}

		/*************************************************************************
		 * 모든 활성 객체 초기화
		 *************************************************************************/
		public void ClearActives()
		{
			// Each Recycle removes the object from actives, so the loop always shrinks the list
			// and ends once it is empty.
			while(actives.Count > 0) {
				Recycle(actives[0]);
			}
		}

		public int count {
			get {
				return actives.Count;
			}
		}
	}

	/*************************************************************************
	 * 공통 객체를 생성하기 위한 기술자 클래스
	 *************************************************************************/
	[System.Serializable]
	public class ObjectDescriptor<T> where T : ControllableObject {
		/// <summary>
		/// Each pool is keyed by this prefab's id.
		/// </summary>
		public T prefab;                //< ObjectController에 의해 전체 재활용을 담당하며
										// 실제 게임에서 사용될 prefab의 id는 prefab의 id를 기반으로함
		public int initialCount;        //< 초기 생성 개수
		public float weight = 1.0f;     //< ObjectController에 등록되었을 때 생성 확률에 적용될 가중치
	}
}
