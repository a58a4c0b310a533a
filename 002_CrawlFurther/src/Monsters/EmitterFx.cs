using UnityEngine;

namespace CrawlFurther.Monsters
{
	// Once per enable, spawns `count` projectiles evenly spread over a full circle,
	// starting from a random angle.
	public class EmitterFx : MonoBehaviour
	{
		public GameObject projectile;
		public int count = 8;

		bool m_done = false;

		void OnEnable() { m_done = false; }

		void Update()
		{
			if (m_done || projectile == null) { return; }
			m_done = true;
			DamageSource source = FxFactory.SourceOf(gameObject);
			float baseAngle = Random.Range(0f, 360f);
			for (int i = 0; i < count; i++)
			{
				FxFactory.SpawnOwned(projectile, (Vector2)transform.position + new Vector2(0f, 8f), source, baseAngle + i * 360f / count);
			}
		}
	}
}
