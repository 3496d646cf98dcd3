/*
 * Describes one stackable consumable: its stats, count and icon. Use applies the stats to the
 * player singleton, flags the inventory so the HUD plays its use animation, and removes the item
 * from the inventory once the count reaches zero. Serialize and the BinaryReader constructor
 * handle the same fields in the same order, with the icon stored by its sprite name.
 */
using System.IO;
using UnityEngine;

[System.Serializable]
public class Item
{
    public string name;
    public ItemType type;
    public int tier;

    /// <summary>
    /// The setter clamps to 0..maxObjects of the player, or to int.MaxValue while no player
    /// instance exists; with maxObjects 5, setting 7 stores 5. Writing the public quantity field
    /// skips this clamp.
    /// </summary>
    public int Quantity
    {
        get
        {
            return quantity;
        }
        set
        {
            quantity = Mathf.Clamp(value, 0, PlayerCombatant.Instance != null ? PlayerCombatant.Instance.maxObjects : int.MaxValue);
        }
    }

    public int quantity;

    public Sprite icon;
    public string audio;

    public float healing;
    public float bleedHealing;
    public float repairing;
    public float boostPercentage;
    public float boostTime;
    public int arrows;

    public Item()
    {
        name = "???";
        Quantity = 1;
    }

    public Item(BinaryReader reader)
    {
        name = reader.ReadString();
        type = (ItemType)reader.ReadInt32();
        tier = reader.ReadInt32();
        Quantity = reader.ReadInt32();
        // The icon is looked up by the sprite name that Serialize wrote, so that sprite has to be
        // in LoadedSprites when reading.
        icon = SystemManager.Instance.LoadedSprites[reader.ReadString()];
        audio = reader.ReadString();

        healing = reader.ReadSingle();
        bleedHealing = reader.ReadSingle();
        repairing = reader.ReadSingle();
        boostPercentage = reader.ReadSingle();
        boostTime = reader.ReadSingle();
        arrows = reader.ReadInt32();
    }

    public void Use()
    {
        Quantity--;

        PlayerCombatant.Instance.Health += healing;
        PlayerCombatant.Instance.Bleed -= bleedHealing;
        PlayerCombatant.Instance.KatanaDurability += repairing;
        if (boostTime > 0.01f)
        {
            PlayerCombatant.Instance.EnergyBoost(boostPercentage, boostTime);
        }

        PlayerCombatant.Instance.inventory.selectedUsed = true;
        PlayerCombatant.Instance.Arrows += arrows;

        if (audio != string.Empty)
        {
            AudioManager.Instance.PlaySound(audio, PlayerMovement.Instance.transform.position);
        }

        // Removal comes after all effects are applied; Remove then moves the inventory selection
        // elsewhere and sets selectedRunout for the HUD.
        if (Quantity <= 0)
        {
            PlayerCombatant.Instance.inventory.Remove(this);
        }
    }

    public Item Clone()
    {
        // Quantity is copied through the setter, so the copy is clamped again against the current
        // maxObjects.
        return new Item()
        {
            name = this.name,
            type = this.type,
            tier = this.tier,
            Quantity = this.Quantity,
            icon = this.icon,
            audio = this.audio,
            healing = this.healing,
            bleedHealing = this.bleedHealing,
            repairing = this.repairing,
            boostPercentage = this.boostPercentage,
            boostTime = this.boostTime,
            arrows = this.arrows
        };
    }

    public void Serialize(BinaryWriter b)
    {
        b.Write(name);
        b.Write((int)type);
        b.Write(tier);
        b.Write(Quantity);
        b.Write(icon.name);
        b.Write(audio);

        b.Write(healing);
        b.Write(bleedHealing);
        b.Write(repairing);
        b.Write(boostPercentage);
        b.Write(boostTime);
        b.Write(arrows);
    }
}
