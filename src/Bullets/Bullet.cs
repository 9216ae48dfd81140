/*
 * Moves a projectile and applies its hits and timed actions. Create builds a GameObject, adds the
 * Bullet, and _Init gives it a trigger sphere, a gravity-free rigidbody, a start position and a
 * velocity. The velocity comes from the actor's facing turned by an angle offset. FixedUpdate
 * moves it each physics step, while Update advances timers and queues Info's actions on the
 * ActionController. Trigger callbacks and AttackExec share _HitTimer as a hit cooldown, and
 * Destroy releases the effect before OnDestroy disposes the controller.
 */
using UnityEngine;
using System.Collections.Generic;
using Characters.Action;
using Effect = MELLAZO.Effect;

namespace Bullets
{
	public class Bullet : MonoBehaviour, IActionSender
	{

		public BulletInfo Info;

		private Chr _Chr;
		private Vector3 _MoveVec;
		private Effect.EffObj _Eff;
		private ActionController _Action;
		private float _Timer;
		private float _HitTimer;
		private float _UpdateTimer;
		private float _Dir;


		public static Bullet Create( Chr chr, string key, float dir, float dist, IActionSender actor )
		{
			GameObject go = new GameObject( key );
			Bullet bullet = go.AddComponent<Bullet>();
			bullet._Init( chr, Data.DataManager.GetBulletInfo( key ), dir, dist, actor );
			return bullet;
		}

		public void AddTimer( float add )
		{
			// Subtracting from _Timer delays expiry: with Info.Time 3, AddTimer(1) makes
			// OnTimeComplete fire after about 4 seconds.
			_Timer += -add;
		}

		private void _Init( Chr chr, BulletInfo info, float dir, float dist, IActionSender actor )
		{
			_Action = new ActionController( this );
			_Chr = chr;
			Info = info;
			_Dir = dir;

			if( Info.EffKey != string.Empty ){
				_Eff = Effect.EffObj.Create( this, Info.EffKey );
			}
			SphereCollider col = gameObject.AddComponent<SphereCollider>();
			col.radius = Info.Radius;
			col.isTrigger = true;
			gameObject.layer = 9;
			
			gameObject.AddComponent<Rigidbody>();
			GetComponent<Rigidbody>().useGravity = false;

			if( Info.IsAttach ){
				// Attached bullets follow the character and skip the forward offset by dist below.
				transform.parent = _Chr.transform;
			}
			Vector3 move_vec = Vector3.zero;
			// A non-Chr actor leaves move_vec zero, so Atan2 gives 0 and the heading is dir alone,
			// measured from +z: dir 90 gives move_vec (1, 0, 0).
			if( actor is Chr ){
				move_vec = ((Chr)actor).GetDirVec();
			}

			//方向
			float angle = Mathf.Atan2( move_vec.x, move_vec.z );
			angle = angle + dir * Mathf.Deg2Rad;
			move_vec.x = Mathf.Sin( angle );
			move_vec.z = Mathf.Cos( angle );
			transform.position = actor.GetGameObject().transform.position;
			
			if( !Info.IsAttach ) {
				transform.position += move_vec * dist;
			}
			// Moves the rigidbody to the transform position just set, so FixedUpdate's first step
			// starts from there.
			GetComponent<Rigidbody>().MovePosition( transform.position );


			//移動ベクトル
			_MoveVec = move_vec * Info.Speed;

			transform.rotation = Quaternion.AngleAxis( Lib.MathHelper.GetRotY( _MoveVec ), Vector3.up );
		}

		void FixedUpdate()
		{
			//移動
			GetComponent<Rigidbody>().MovePosition( transform.position + _MoveVec * Time.deltaTime );
		}

		void Update()
		{
			//時間経過でアクション
			if( Info.Time > 0 ){
				_Timer += Time.deltaTime;
				// _Timer is never reset here, so AddAction is also called on every later frame.
				if( Info.Time < _Timer  ){
					_Action.AddAction( Info.OnTimeComplete, this, false );
				}
			}

			_Action.Update();

			_HitTimer += Time.deltaTime;
			_UpdateTimer += Time.deltaTime;

			// With UpdateTime 0.5, OnUpdate is queued once _UpdateTimer passes 0.5, and the count
			// then restarts from zero.
			if( Info.UpdateTime > 0 && _UpdateTimer > Info.UpdateTime ){
				_UpdateTimer = 0f;
				_Action.AddAction( Info.OnUpdate, this, false );
			}
		}


		public void AttackExec( float dist, float angle, float pow, List<ActionElement> dmg_action, List<ActionElement> hit_action )
		{
			if( !_Chr ) return;

			//クールタイム中
			if( _HitTimer != 0 && _HitTimer < Info.HitTimer ) return;

			// Collects objects inside a fan of radius dist and width angle, centred on the
			// bullet's Y rotation.
			List<GameObject> list = Lib.MathHelper.HitTestFan(
				transform.position, dist, Lib.MathHelper.GetRotY( gameObject ), angle, 2048, 8
			);

			for( int i = 0; i < list.Count; i ++ )
			{
				GameObject go = list[ i ];
				//自分で当たったら弾く
				if( go == _Chr.gameObject ) continue;

				Chr chr = go.GetComponent<Chr>();

				bool hit = false;

				// IsNoDamage hits any living character and IsTargetAlly hits only the same group;
				// otherwise Damage decides. For example, Atk 10, pow 1.5 and Attribute 2 give 17.
				if( Info.IsNoDamage ){
					hit = chr.IsAlive;
				}
				else if( Info.IsTargetAlly ){
					hit = _Chr.GroupID == chr.GroupID;
				}
				else {
					hit = chr.Damage( this, _Chr, _Chr.Status.Atk * pow + Info.Attribute, Info.OnDamage );
				}

				if( hit ) {
					// Resetting to zero leaves the cooldown open for the rest of this step.
					// IsSingleHit's 0.001 closes it for later callbacks until HitTimer elapses.
					_HitTimer = 0f;
					Hit( chr );
					if( Info.IsSingleHit ){
						_HitTimer = 0.001f;
					}
				}
			}
		}



		#region IActionSender

		public Chr GetActorChr()
		{
			return _Chr;
		}

		public GameObject GetModel()
		{
			// A bullet with no effect key has no model.
			return _Eff == null ? null : _Eff.gameObject;
		}

		public GameObject GetGameObject()
		{
			// Unity's overloaded equality makes a destroyed component compare equal to null, so
			// callers receive null.
			if( this == null ) return null;
			return gameObject;
		}
		public void AddEff( string key, Effect.EffObj eff )
		{
			// Effects are parented to the bullet so they travel with it; RemoveEff does nothing.
			eff.transform.parent = transform;
		}
		public void RemoveEff( string key )
		{
		}

		#endregion


		void OnTriggerEnter( Collider collider )
		{
			if( _HitTimer != 0 && _HitTimer < Info.HitTimer ) return;

			// Layer 11 colliders are treated as characters. Contact with any other layer queues
			// OnHit on the bullet itself, unless the bullet targets allies.
			if( collider.gameObject.layer == 11 )
			{
				if( _Chr == null || collider.gameObject == _Chr.gameObject ) return;

				Chr chr = collider.GetComponent<Chr>();
				bool hit = false;

				if( Info.IsNoDamage ){
					hit = chr.IsAlive;
				}
				else if( Info.IsTargetAlly ){
					hit = _Chr.GroupID == chr.GroupID;
				}
				else {
					// Trigger contact uses Atk + Attribute, with no pow multiplier.
					hit = chr.Damage( this, _Chr, _Chr.Status.Atk + Info.Attribute, Info.OnDamage );
				}

				if( hit ){
					_HitTimer = 0f;
					Hit( chr );
					if( Info.IsSingleHit ){
						_HitTimer = 0.001f;
					}
				}
			}
			else
			if( !Info.IsTargetAlly ) {
				_Action.AddAction( Info.OnHit, this, false );
			}
		}

		void OnTriggerStay( Collider collider )
		{
			if( _HitTimer != 0 && _HitTimer < Info.HitTimer ) return;

			if( collider.gameObject.layer == 11 )
			{
				if( _Chr == null || collider.gameObject == _Chr.gameObject ) return;

				Chr chr = collider.GetComponent<Chr>();
				bool hit = false;

				if( Info.IsNoDamage ){
					hit = chr.IsAlive;
				}
				else if( Info.IsTargetAlly ){
					hit = _Chr.GroupID == chr.GroupID;
				}
				else {
					hit = chr.Damage( this, _Chr, _Chr.Status.Atk + Info.Attribute, Info.OnDamage );
				}

				if( hit ){
					_HitTimer = 0f;
					Hit( chr );
					if( Info.IsSingleHit ){
						_HitTimer = 0.001f;
					}
				}
			}
		}
		
		/// <summary>
		/// ヒット時。
		/// </summary>
		/// <param name="target">Target.</param>
		public void Hit( Chr target ) {
			// Hit is skipped while the controller is active, though the caller has already reset
			// _HitTimer.
			if( _Action.IsActive ) return;

			_Action.AddAction( Info.OnHit, target, false );
			target.SetAction( Info.OnTouching );
		}

		/// <summary>
		/// 削除。
		/// </summary>
		public void Destroy() {
			
			if( _Eff != null ){
				// Unparenting keeps the effect from being destroyed along with the bullet's
				// hierarchy, leaving its end to Dispose.
				_Eff.transform.parent = null;
				_Eff.Dispose();
			}
			
			Destroy( this.gameObject );
		}
		
		void OnDestroy()
		{
			_Chr = null;
			_Eff = null;
			// OnDestroy runs however the object is destroyed, so the controller is disposed here
			// and not in Destroy.
			_Action.Dispose();
			_Action = null;
		}
	}
}
