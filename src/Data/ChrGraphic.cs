/*
 * Finds the graphic pieces that one piece of equipment adds to one character, reads them from the
 * chr_graphic table and caches them per pair of character and equipment keys. Each matching row
 * becomes either a model attached to a bone with an offset or a material put on renderers. A row
 * whose Type is anything other than "Attach" is taken as a material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Data
{
    // Rows of chr_graphic.txt: what an equipment's GraphicKey puts on a character's GraphicKey.
    public class ChrGraphic
    {
        /// <summary>
        /// Only marks the two row kinds below and has no members of its own.
        /// </summary>
        public abstract class ChrGraphicElement
        {
        }

        // A model/equip/<ModelKey> prefab attached to a bone.
        public class ChrGraphicAttach : ChrGraphicElement
        {
            public string ModelKey;
            public string Bone;
            public Vector3 OffsetPos;
            public Quaternion OffsetRot;
            public Vector3 OffsetScl;
        }

        // Materials/<MaterialName> put on the renderer named Target ("*" = every renderer).
        public class ChrGraphicTexture : ChrGraphicElement
        {
            public string MaterialName;
            public string Target;
        }

        /// <summary>
        /// Each key pair is filled on its first request and never cleared. The list returned is the
        /// cached object itself, so a change to it reaches every later caller.
        /// </summary>
        private static Dictionary<string, List<ChrGraphicElement>> _Cache = new Dictionary<string, List<ChrGraphicElement>>();

        public static List<ChrGraphicElement> Get(string chrGraphicKey, string equipGraphicKey)
        {
            string cacheKey = chrGraphicKey + "/" + equipGraphicKey;
            List<ChrGraphicElement> list;
            if (_Cache.TryGetValue(cacheKey, out list))
            {
                return list;
            }
            list = new List<ChrGraphicElement>();
            foreach (var row in DataManager.LoadTable("chr_graphic"))
            {
                // A null equipment key matches no row and caches an empty list under "<chr>/", the
                // same cache key an empty-string equipment key would use. A table without a Chr,
                // Equip or Type column throws at these lookups.
                if (equipGraphicKey == null || row["Chr"] != chrGraphicKey || row["Equip"] != equipGraphicKey)
                {
                    continue;
                }
                if (row["Type"] == "Attach")
                {
                    // Offset cells are "x,y,z" text, and the rotation is given as Euler angles in
                    // degrees. An empty or "-" cell gives a zero vector.
                    list.Add(new ChrGraphicAttach
                    {
                        ModelKey = row["ModelKey"],
                        Bone = row["Bone"],
                        OffsetPos = DataManager.ToVector3(DataManager.Cell(row, "OffsetPos")),
                        OffsetRot = Quaternion.Euler(DataManager.ToVector3(DataManager.Cell(row, "OffsetRot"))),
                        OffsetScl = DataManager.ToVector3(DataManager.Cell(row, "OffsetScl"))
                    });
                }
                else
                {
                    // MaterialName and Target are read without Cell, so a missing column throws
                    // and "-" is kept as written.
                    list.Add(new ChrGraphicTexture { MaterialName = row["MaterialName"], Target = row["Target"] });
                }
            }
            _Cache.Add(cacheKey, list);
            return list;
        }
    }
}
