/*
 * Builds the scene graph. Entities hold a local transform and a child collection that keeps each
 * child's Parent in step, compose world transforms up the parent chain, and update and draw
 * depth-first with the parent before its children. A camera's view comes from its own world
 * transform. ModelEntity copies a model's bones into a Skeleton, lets its clip players write bone
 * transforms each update, and at draw time chains those transforms from parent to child for each
 * mesh's effects along with the camera's matrices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DNA.Drawing.Animation;

namespace DNA.Drawing
{
    public struct Angle
    {
        public float Radians;

        public static Angle FromDegrees(float degrees)
        {
            return new Angle { Radians = MathHelper.ToRadians(degrees) };
        }
    }

    /// <summary>
    /// A node of the scene: placed by LocalToParent in its parent, updated and drawn with its children.
    /// </summary>
    public class Entity
    {
        public string Name;
        public Matrix LocalToParent = Matrix.Identity;
        public readonly EntityCollection Children;

        public Entity()
        {
            Children = new EntityCollection(this);
        }

        public Entity Parent { get; internal set; }

        public Matrix WorldTransform
        {
            // Local is applied first, then the parent's world, walking the whole chain on each
            // call: a child at (1,0,0) under a parent at (0,5,0) ends up at (1,5,0).
            get { return Parent == null ? LocalToParent : LocalToParent * Parent.WorldTransform; }
        }

        public void RemoveFromParent()
        {
            if (Parent != null)
            {
                // Going through the collection lets RemoveItem clear Parent.
                Parent.Children.Remove(this);
            }
        }

        /// <summary>
        /// Runs OnUpdate on this entity, then on its children.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            OnUpdate(gameTime);
            // A copy is walked so that OnUpdate may add or remove children; a child removed during
            // this pass still updates once, and one added waits for the next update.
            foreach (Entity child in new List<Entity>(Children))
            {
                child.Update(gameTime);
            }
        }

        protected virtual void OnUpdate(GameTime gameTime)
        {
        }

        public void Draw(GraphicsDevice device, Camera camera)
        {
            OnDraw(device, camera);
            // The live collection is walked here, so changing Children during a draw throws
            // InvalidOperationException.
            foreach (Entity child in Children)
            {
                child.Draw(device, camera);
            }
        }

        protected virtual void OnDraw(GraphicsDevice device, Camera camera)
        {
        }
    }

    /// <summary>
    /// An entity's children: adding one makes this entity its parent, taking it from a former one.
    /// </summary>
    public class EntityCollection : Collection<Entity>
    {
        readonly Entity _owner;

        internal EntityCollection(Entity owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, Entity item)
        {
            // This keeps an entity in one collection only; a null item throws
            // NullReferenceException here.
            item.RemoveFromParent();
            // The clamp is needed because the removal can shrink Count: inserting a at index 2
            // into [a, b] first leaves [b], then puts a at 1.
            base.InsertItem(Math.Min(index, Count), item);
            item.Parent = _owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    /// <summary>
    /// Views the scene from its world transform.
    /// </summary>
    public class Camera : Entity
    {
        public float NearPlane = 0.1f;
        public float FarPlane = 1000f;

        public Matrix View
        {
            // A camera whose world places it at (0,0,10) gives a view that moves the scene by
            // (0,0,-10).
            get { return Matrix.Invert(WorldTransform); }
        }

        public virtual Matrix GetProjection(Viewport viewport)
        {
            // The base camera uses no projection; PerspectiveCamera supplies a real one.
            return Matrix.Identity;
        }
    }

    public class PerspectiveCamera : Camera
    {
        public Angle FieldOfView = Angle.FromDegrees(45);

        public override Matrix GetProjection(Viewport viewport)
        {
            // The aspect comes from the viewport, about 1.78 for 1280x720.
            return Matrix.CreatePerspectiveFieldOfView(FieldOfView.Radians, viewport.AspectRatio, NearPlane, FarPlane);
        }
    }

    public class Bone
    {
        public string Name;
        public int ParentIndex;
        public Matrix Transform;
    }

    public class Skeleton : List<Bone>
    {
        public Bone this[string name]
        {
            // Gives the first bone with that name, or null, which Pose skips.
            get { return Find(b => b.Name == name); }
        }
    }

    /// <summary>
    /// A model with its skeleton, posed by the clips in the model's Tag and drawn with the bone transforms.
    /// </summary>
    public class ModelEntity : Entity
    {
        public readonly Model Model;
        public readonly Skeleton Skeleton = new Skeleton();
        readonly List<AnimationPlayer> _players = new List<AnimationPlayer>();

        public ModelEntity(Model model)
        {
            Model = model;
            foreach (ModelBone bone in model.Bones)
            {
                // A parent index of -1 marks a root; OnDraw needs each parent to come before its
                // children in this list.
                Skeleton.Add(new Bone { Name = bone.Name, ParentIndex = bone.Parent == null ? -1 : bone.Parent.Index, Transform = bone.Transform });
            }
        }

        /// <summary>
        /// A player of the model's clip of that name, playing; an unknown name throws KeyNotFoundException.
        /// </summary>
        public AnimationPlayer PlayClip(string name, bool loop)
        {
            // Model.Tag must hold the clip dictionary that AnimationClipsReader reads, or the cast
            // fails.
            var player = new AnimationPlayer(((Dictionary<string, AnimationClip>)Model.Tag)[name]) { Looping = loop };
            player.Play();
            // Players are kept after they finish and go on posing their last frame; a later player
            // overwrites bones that an earlier one set.
            _players.Add(player);
            return player;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            foreach (AnimationPlayer player in _players)
            {
                // Advancing before posing makes the pose match this update's time.
                player.Update(gameTime.ElapsedGameTime);
                player.Pose(Skeleton);
            }
            base.OnUpdate(gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, Camera camera)
        {
            var transforms = new Matrix[Skeleton.Count];
            for (int i = 0; i < Skeleton.Count; i++)
            {
                int parent = Skeleton[i].ParentIndex;
                // The parent's entry must already be set: bone 1 under root 0 gets T1 * T0.
                transforms[i] = parent < 0 ? Skeleton[i].Transform : Skeleton[i].Transform * transforms[parent];
            }
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    var matrices = effect as IEffectMatrices;
                    if (matrices != null)
                    {
                        // The mesh's bone transform is applied first, then the entity's place in
                        // the world.
                        matrices.World = transforms[mesh.ParentBone.Index] * WorldTransform;
                        matrices.View = camera.View;
                        matrices.Projection = camera.GetProjection(device.Viewport);
                    }
                }
                mesh.Draw();
            }
        }
    }
}
