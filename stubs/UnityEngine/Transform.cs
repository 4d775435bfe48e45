// Stand-in for UnityEngine.Transform: a 2D hierarchy (position, z rotation, scale) with world
// position get/set; setting parent keeps the world position, rotation and scale, as Unity does.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Every world value comes from walking the parent chain: TransformPoint scales, rotates and
	/// offsets a point and passes it to the parent, and InverseTransformPoint undoes those steps
	/// from the root down.
	/// </summary>
	public class Transform : Component
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition;
		Vector3 m_localScale = Vector3.one;
		float m_angle;

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		/// <summary>
		/// Setting localEulerAngles keeps only z, unlike Unity, which keeps all three angles.
		/// </summary>
		public Vector3 localEulerAngles { get { return new Vector3(0, 0, m_angle); } set { m_angle = value.z; } }
		public Quaternion rotation { get { return new Quaternion(worldAngle); } }

		internal float worldAngle { get { return m_parent == null ? m_angle : m_parent.worldAngle + m_angle; } }

		internal Vector3 lossyScale
		{
			get
			{
				if (m_parent == null) return m_localScale;
				Vector3 p = m_parent.lossyScale;
				return new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
			}
		}

		/// <summary>A point in this transform's local space, in world space.</summary>
		internal Vector3 TransformPoint(Vector3 p)
		{
			float a = m_angle * Mathf.Deg2Rad;
			float x = p.x * m_localScale.x, y = p.y * m_localScale.y;
			Vector3 q = new Vector3(x * Mathf.Cos(a) - y * Mathf.Sin(a) + m_localPosition.x, x * Mathf.Sin(a) + y * Mathf.Cos(a) + m_localPosition.y, p.z + m_localPosition.z);
			return m_parent == null ? q : m_parent.TransformPoint(q);
		}

		/// <summary>A world point in this transform's local space.</summary>
		internal Vector3 InverseTransformPoint(Vector3 w)
		{
			Vector3 q = m_parent == null ? w : m_parent.InverseTransformPoint(w);
			float a = -m_angle * Mathf.Deg2Rad;
			float x = q.x - m_localPosition.x, y = q.y - m_localPosition.y;
			float rx = x * Mathf.Cos(a) - y * Mathf.Sin(a), ry = x * Mathf.Sin(a) + y * Mathf.Cos(a);
			return new Vector3(m_localScale.x == 0 ? 0 : rx / m_localScale.x, m_localScale.y == 0 ? 0 : ry / m_localScale.y, q.z - m_localPosition.z);
		}

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Transform parent
		{
			get { return m_parent; }
			set
			{
				Vector3 pos = position, scale = lossyScale;
				float angle = worldAngle;
				if (m_parent != null) m_parent.m_children.Remove(this);
				m_parent = value;
				if (value != null) value.m_children.Add(this);
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				m_localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
				m_angle = value == null ? angle : angle - value.worldAngle;
				position = pos;
			}
		}

		/// <summary>Reparents keeping the local values of another transform (used by Instantiate).</summary>
		internal void SetParentLocal(Transform parent, Transform like)
		{
			m_parent = parent;
			parent.m_children.Add(this);
			m_localPosition = like.m_localPosition;
			m_localScale = like.m_localScale;
			m_angle = like.m_angle;
		}

		public Transform GetChild(int index) { return m_children[index]; }

		/// <summary>
		/// A name containing '/' is not read as a path here, unlike Unity's Find.
		/// </summary>
		public Transform Find(string name)
		{
			foreach (Transform t in m_children)
				if (t.gameObject.name == name) return t;
			return null;
		}
	}
}
