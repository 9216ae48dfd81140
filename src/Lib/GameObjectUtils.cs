/*
 * Searches below a root GameObject recursively. Both methods look at children in index order and
 * search each child's subtree before moving to the next sibling, and neither ever matches the root
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lib
{
    public static class GameObjectUtils
    {
        /// <summary>
        /// The first descendant of root with this name, depth-first; null when none.
        /// </summary>
        public static GameObject FindChild(GameObject root, string name)
        {
            Transform tr = root.transform;
            for (int i = 0; i < tr.childCount; i++)
            {
                GameObject child = tr.GetChild(i).gameObject;
                // If the root has child A holding B, followed by a direct child B, the B nested
                // under A is returned first.
                if (child.name == name)
                {
                    return child;
                }
                GameObject found = FindChild(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Every descendant of root with this tag, depth-first.
        /// </summary>
        public static List<GameObject> FindChildrenByTag(GameObject root, string tag)
        {
            var list = new List<GameObject>();
            _FindChildrenByTag(root.transform, tag, list);
            return list;
        }

        private static void _FindChildrenByTag(Transform tr, string tag, List<GameObject> list)
        {
            for (int i = 0; i < tr.childCount; i++)
            {
                Transform child = tr.GetChild(i);
                // A match is added and its children are still searched, so tagged objects nested
                // inside tagged objects are all returned, each parent before its children.
                if (child.gameObject.tag == tag)
                {
                    list.Add(child.gameObject);
                }
                _FindChildrenByTag(child, tag, list);
            }
        }
    }
}
