using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BattleCubes.Gameplay
{
    /// <summary>
    /// A model placed in the map that the player collides with. Its boxes are in world space,
    /// placed as LocalPlayer.DrawCollisions draws the model, so it blocks where it is seen.
    /// </summary>
    public class CollisionModel
    {
        /// <summary>
        /// The mesh-space box of each mesh, read once per model from its vertex buffers.
        /// </summary>
        static Dictionary<Model, List<BoundingBox>> meshBoxes = new Dictionary<Model, List<BoundingBox>>();

        Model colModel;
        Vector3 position;
        Vector3 rotation;
        List<BoundingBox> boundings;

        /// <summary>
        /// Name of the mesh whose bone fires, or "None".
        /// </summary>
        public string firePos = "None";

        public Color DebugColor = Color.White;

        /// <summary>
        /// Places the model; rotation is in degrees. Every caller passes false and 0 for the last
        /// two arguments, which are not used.
        /// </summary>
        public CollisionModel(Model model, Vector3 position, Vector3 rotation, bool flag, float value)
        {
            colModel = model;
            this.position = position;
            this.rotation = rotation;
        }

        public Model ColModel
        {
            get { return colModel; }
        }

        public Vector3 Position
        {
            get { return position; }
        }

        public Vector3 Rotation
        {
            get { return rotation; }
        }

        /// <summary>
        /// The world-space boxes of the model, one a mesh.
        /// </summary>
        public List<BoundingBox> GetBounding
        {
            get
            {
                if (boundings == null)
                {
                    List<BoundingBox> boxes = new List<BoundingBox>();
                    Matrix[] bones = new Matrix[colModel.Bones.Count];
                    colModel.CopyAbsoluteBoneTransformsTo(bones);
                    Matrix placement = Matrix.CreateRotationX(MathHelper.ToRadians(rotation.X)) *
                                       Matrix.CreateRotationY(MathHelper.ToRadians(rotation.Y)) *
                                       Matrix.CreateRotationZ(MathHelper.ToRadians(rotation.Z)) *
                                       Matrix.CreateTranslation(position);
                    List<BoundingBox> local = MeshBoxes(colModel);

                    for (int i = 0; i < colModel.Meshes.Count; i++)
                    {
                        Matrix world = bones[colModel.Meshes[i].ParentBone.Index] * placement;
                        Vector3[] corners = local[i].GetCorners();
                        Vector3.Transform(corners, ref world, corners);
                        boxes.Add(BoundingBox.CreateFromPoints(corners));
                    }
                    boundings = boxes;
                }
                return boundings;
            }
        }

        static List<BoundingBox> MeshBoxes(Model model)
        {
            lock (meshBoxes)
            {
                List<BoundingBox> boxes;
                if (meshBoxes.TryGetValue(model, out boxes))
                    return boxes;

                boxes = new List<BoundingBox>();
                foreach (ModelMesh mesh in model.Meshes)
                {
                    List<Vector3> points = new List<Vector3>();
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                        int offset = 0;
                        foreach (VertexElement element in part.VertexBuffer.VertexDeclaration.GetVertexElements())
                        {
                            if (element.VertexElementUsage == VertexElementUsage.Position)
                                offset = element.Offset;
                        }
                        Vector3[] positions = new Vector3[part.NumVertices];
                        part.VertexBuffer.GetData(part.VertexOffset * stride + offset, positions, 0, part.NumVertices, stride);
                        points.AddRange(positions);
                    }
                    boxes.Add(BoundingBox.CreateFromPoints(points));
                }
                meshBoxes.Add(model, boxes);
                return boxes;
            }
        }
    }
}
