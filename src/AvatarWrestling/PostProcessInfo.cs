/*
 * Holds changes queued for one avatar (a position, a velocity and damage) until Apply writes them;
 * Mockup.Update calls Apply between a state's PreProcess and PostProcess. Setting a key twice
 * before Apply keeps only the last value.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace AvatarWrestling
{
	public class PostProcessInfo
	{
		private Dictionary<PostInfoVectorKey, Vector3> vectors = new Dictionary<PostInfoVectorKey, Vector3>();
		private Dictionary<PostInfoValueKey, float> values = new Dictionary<PostInfoValueKey, float>();

		public PostProcessInfo(){ }

		public void SetVector(PostInfoVectorKey in_key, Vector3 in_v)
		{
			if(vectors.ContainsKey(in_key))
			{
				vectors[in_key] = in_v;
			}
			else
			{
				vectors.Add(in_key, in_v);
			}
		}

		public void SetValue(PostInfoValueKey in_key, float in_v)
		{
			if(values.ContainsKey(in_key))
			{
				values[in_key] = in_v;
			}
			else
			{
				values.Add(in_key, in_v);
			}
		}

		/// <summary>
		/// Vectors are applied before damage, and both stores are then emptied, so each change is
		/// applied once.
		/// </summary>
		public void Apply(Avatar in_av)
		{
			foreach(KeyValuePair<PostInfoVectorKey, Vector3> kvPair in vectors)
			{
				switch(kvPair.Key)
				{
					case PostInfoVectorKey.Position:{
						in_av.position = kvPair.Value;
						break;}
					
					case PostInfoVectorKey.Velocity: {
						in_av.SetVelocity(kvPair.Value);
						break;
					}
				}
			}
			vectors.Clear();
			foreach (KeyValuePair<PostInfoValueKey, float> kvPair in values)
			{
				switch(kvPair.Key)
				{
					case PostInfoValueKey.Damage:{
						in_av.TakeDamage(kvPair.Value);
						break;
					}
				}
			}
			values.Clear();
		}
	}
}
