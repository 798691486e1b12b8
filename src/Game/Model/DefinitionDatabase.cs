/*
 * Defines the booster data. A ScriptableObject asset holds the booster definitions and product
 * packs, and when it is enabled it indexes the definitions in a DefinitionDatabase.
 * BoosterDefinition keeps its values in private fields that both Unity and Json.NET serialize, and
 * exposes them read-only except for Identifier. It also loads its icon sprite on demand.
 * BoosterProductPackDefinition describes a store pack of several booster identifiers, each granted
 * the same amount.
 */
using Game.Model;
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace Game.Model {
	[CreateAssetMenu(menuName = "Game/Booster Database", order = 1000)]
	public class BoosterDatabase : ScriptableObject {
		public BoosterDefinition[] boosterList;
		public BoosterProductPackDefinition[] boosterProductPackList;

		public DefinitionDatabase<BoosterDefinition> boosters;

		/// <summary>
		/// Unity calls OnEnable when the asset loads, so the index is rebuilt from boosterList each
		/// time; edits to the list reach the index only on the next enable.
		/// </summary>
		private void OnEnable() {
			boosters = new DefinitionDatabase<BoosterDefinition>(this.boosterList);
		}
	}

	[Serializable]
	public class BoosterDefinition : DefinitionDatabaseIndexable {
		/// <summary>
		/// Holds the loaded sprite; being private without SerializeField or JsonProperty, neither
		/// Unity nor Json.NET saves it.
		/// </summary>
		private Sprite icon;

		[JsonProperty]
		[SerializeField] public int _identifier;
		[JsonProperty]
		[SerializeField]
		private string _stonePrefab;
		[JsonProperty]
		[SerializeField] private string _iconName = string.Empty;
		[JsonProperty]
		[SerializeField] private string _name = string.Empty;
		[JsonProperty]
		[SerializeField] private string _description = string.Empty;
		[JsonProperty]
		[SerializeField] private string _trackingName = string.Empty;
		/// <summary>
		/// Booster stores this value and uses it to look the definition up again after
		/// deserialization.
		/// </summary>
		public int Identifier {
			get { return _identifier; }
			set { _identifier = value; }
		}

		public string iconName {
			get {
				return _iconName;
			}
		}

		public string name {
			get {
				return _name;
			}
		}

		public string description {
			get {
				return _description;
			}
		}

		public string stonePrefab {
			get {
				return _stonePrefab;
			}
		}

		public string trackingName {
			get {
				return _trackingName;
			}
		}

		public Sprite Icon {
			get {

				// The sprite is fetched by iconName on first access and cached; if the lookup
				// gives null, it is tried again on the next access.
				if (icon == null) {
					icon = GameManager.GetContent.GetSprite(this.iconName);
				}

				return icon;
			}
		}

		public BoosterDefinition Clone() {
			return this.Copy();
		}

		public override string ToString() {
			return string.Format("BoosterDefinition: {0} ({1})", this.name, this.iconName);
		}
	}

	[Serializable]
	public class BoosterProductPackDefinition {
		[SerializeField]
		protected int[] boosterIdentifiers;

		[SerializeField]
		protected string name;

		[SerializeField]
		protected string description;

		[SerializeField]
		protected Sprite icon;

		[SerializeField]
		[Tooltip("Amount per BoosterIdentifier")]
		protected int amount = 1;

		[SerializeField]
		protected int gemCost = 100;

		[SerializeField]
		protected bool visibleInStore = true;

		public int[] BoosterIdentifiers {
			get {
				return this.boosterIdentifiers;
			}
		}

		public int Amount {
			get {
				return this.amount;
			}
		}

		public int GemCost {
			get {
				return this.gemCost;
			}
		}

		public string Name {
			get {
				return this.name;
			}
		}

		public string Description {
			get {
				return this.description;
			}
		}

		public bool VisibleInStore {
			get {
				return this.visibleInStore;
			}
		}

		public Sprite Icon {
			get {
				return this.icon;
			}
		}

		/// <summary>
		/// Boosters granted in total: identifiers times amount, e.g. three identifiers with amount
		/// 2 give 6; a null identifier list gives 0.
		/// </summary>
		public int TotalAmount {
			get {
				return this.boosterIdentifiers != null ? this.boosterIdentifiers.Length * this.amount : 0;
			}
		}
	}
}
