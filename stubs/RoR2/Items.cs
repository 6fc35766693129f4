// Stand-in for the game (RoR2): items (ItemDef, tiers, tags, Inventory), pickups (PickupIndex, PickupCatalog, droplets) and drop tables.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss, FoodTier, AssignedAtRuntime }
    public enum ItemTag { Any, Damage, Healing, Utility, OnKillEffect, EquipmentRelated, SprintRelated, AIBlacklist, Scrap, CannotSteal, CannotCopy, WorldUnique, BrotherBlacklist, CannotDuplicate, HoldoutZoneRelated, InteractableRelated, ObliterationRelated, OnStageBeginEffect, Count }

    public class ItemTierDef : ScriptableObject
    {
        public ItemTier tier;
    }

    public partial class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public ItemTierDef _itemTierDef;
        [Obsolete] public ItemTier deprecatedTier = ItemTier.NoTier;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public bool canRemove = true, hidden;
        public ItemTag[] tags = new ItemTag[0];
        public ExpansionDef requiredExpansion;
#pragma warning disable CS0612
        public ItemTier tier { get => _itemTierDef ? _itemTierDef.tier : deprecatedTier; set { deprecatedTier = value; _itemTierDef = null; } }
#pragma warning restore CS0612
    }

    public class Inventory : NetworkBehaviour
    {
        readonly Dictionary<ItemDef, int> counts = new Dictionary<ItemDef, int>();
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        public event Action onInventoryChanged;
        public static event Action<Inventory> onInventoryChangedGlobal;

        public int GetItemCount(ItemDef itemDef) => itemDef && counts.TryGetValue(itemDef, out var n) ? n : 0;
        public int GetItemCountEffective(ItemDef itemDef) => GetItemCount(itemDef);
        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            if (!itemDef || count <= 0) return;
            int n = GetItemCount(itemDef);
            counts[itemDef] = n + count;
            if (n == 0) itemAcquisitionOrder.Add(itemDef.itemIndex);
            Changed();
        }
        public void RemoveItem(ItemDef itemDef, int count = 1)
        {
            if (!itemDef || count <= 0) return;
            int n = GetItemCount(itemDef);
            if (n == 0) return;
            counts[itemDef] = Mathf.Max(0, n - count);
            if (counts[itemDef] == 0) { counts.Remove(itemDef); itemAcquisitionOrder.Remove(itemDef.itemIndex); }
            Changed();
        }
        void Changed()
        {
            onInventoryChanged?.Invoke();
            onInventoryChangedGlobal?.Invoke(this);
            var m = GetComponent<CharacterMaster>();
            var b = m ? m.GetBody() : GetComponent<CharacterBody>();
            if (b) b.OnInventoryChanged();
        }
    }

    public struct PickupIndex : IEquatable<PickupIndex>
    {
        public readonly int value;
        public PickupIndex(int value) { this.value = value < 0 ? -1 : value; }
        public static readonly PickupIndex none = new PickupIndex(-1);
        public ItemIndex itemIndex { get { var d = PickupCatalog.GetPickupDef(this); return d != null ? d.itemIndex : ItemIndex.None; } }
        public bool Equals(PickupIndex o) => value == o.value;
        public override bool Equals(object o) => o is PickupIndex p && Equals(p);
        public override int GetHashCode() => value;
    }

    public class PickupDef
    {
        public PickupIndex pickupIndex;
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemDef itemDef;
        public string internalName, nameToken;
        public Sprite iconSprite;
        public GameObject displayPrefab;
    }

    // Pickups are made as items are asked for, one per item.
    public static class PickupCatalog
    {
        static readonly List<PickupDef> defs = new List<PickupDef>();
        /// <summary>
        /// Indices here follow the order in which items are asked for, so a pickup's value can
        /// differ from the game's. The game builds the catalog once at startup over all items and
        /// equipment.
        /// </summary>
        public static PickupIndex FindPickupIndex(ItemDef itemDef)
        {
            if (!itemDef) return PickupIndex.none;
            int i = defs.FindIndex(d => d.itemDef == itemDef);
            if (i < 0)
            {
                i = defs.Count;
                defs.Add(new PickupDef { pickupIndex = new PickupIndex(i), itemDef = itemDef, itemIndex = itemDef.itemIndex, internalName = "ItemIndex." + itemDef.name, nameToken = itemDef.nameToken, iconSprite = itemDef.pickupIconSprite, displayPrefab = itemDef.pickupModelPrefab });
            }
            return new PickupIndex(i);
        }
        public static PickupDef GetPickupDef(PickupIndex pickupIndex) => pickupIndex.value >= 0 && pickupIndex.value < defs.Count ? defs[pickupIndex.value] : null;
    }

    public abstract class PickupDropTable : ScriptableObject
    {
        public PickupIndex GenerateDrop(Xoroshiro128Plus rng) => GenerateDropPreReplacement(rng);
        protected abstract PickupIndex GenerateDropPreReplacement(Xoroshiro128Plus rng);
    }

    public class ExplicitPickupDropTable : PickupDropTable
    {
        [Serializable] public struct PickupDefEntry { public UnityEngine.Object pickupDef; public float pickupWeight; }
        public PickupDefEntry[] pickupEntries = new PickupDefEntry[0];
        /// <summary>
        /// Entries whose pickupDef is not an ItemDef are skipped here. The game's table also
        /// accepts equipment definitions.
        /// </summary>
        IEnumerable<(PickupIndex index, float weight)> Entries() => pickupEntries.Where(e => e.pickupDef is ItemDef && e.pickupWeight > 0f).Select(e => (PickupCatalog.FindPickupIndex((ItemDef)e.pickupDef), e.pickupWeight));
        protected override PickupIndex GenerateDropPreReplacement(Xoroshiro128Plus rng)
        {
            var list = Entries().ToList();
            float total = list.Sum(e => e.weight), roll = rng.nextNormalizedFloat * total;
            foreach (var e in list) { if (roll < e.weight) return e.index; roll -= e.weight; }
            return list.Count > 0 ? list[list.Count - 1].index : PickupIndex.none;
        }
    }

    public class Xoroshiro128Plus
    {
        readonly System.Random random;
        /// <summary>
        /// The game runs the xoroshiro128+ algorithm. This stub draws from System.Random seeded
        /// with the two folded halves of the seed, so one seed gives different rolls than in the
        /// game.
        /// </summary>
        public Xoroshiro128Plus(ulong seed) { random = new System.Random((int)(seed ^ (seed >> 32))); }
        public float nextNormalizedFloat => (float)random.NextDouble();
    }
}
