/*
 * On Awake, sets each renderer material's render queue from the value at the same index, ignoring
 * extras on either side; SetRenderQueueValue changes only the stored values.
 */
using UnityEngine;

[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour {
	[SerializeField] protected int[] m_queues = new int[]{3000};
 
	protected void Awake() {
		Material[] materials = renderer.materials;
		for (int i = 0; i < materials.Length && i < m_queues.Length; ++i) {
			materials[i].renderQueue = m_queues[i];
		}
	}

	public void SetRenderQueueValue(int value) {
		for (int i = 0; i < m_queues.Length; ++i) {
			m_queues[i] = value;
		}
	}
}
