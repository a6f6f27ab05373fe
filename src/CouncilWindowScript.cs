/*
 * Council window: it shows faction slabs, the current councilman and, when a selection is needed,
 * a slab for each candidate. Clicking a candidate opens a yes/no confirmation listing every
 * faction's influence change; confirming calls SelectedNewCouncilHead and refreshes. While the
 * manager forces a selection, Close and the tab actions refuse with an error message, and only
 * ForceClose gets past that check. Initialize must receive the manager before Open or
 * RefreshDisplay, since both read it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Infrastructure;
using TMPro;
using System.Linq;

namespace RalsaNo
{
    public class CouncilWindowScript : WindowPanelBaseScript
    {
        [SerializeField]
        protected LayoutGroup potentialCouncilmen;
        [SerializeField]
        protected LayoutGroup factionsParent;
        [SerializeField]
        protected CouncilmanSlabScript currentCouncilman;
        [SerializeField]
        protected CouncilmanSlabScript councilmanOptionPrefab;
        [SerializeField]
        protected CouncilFactionSlabScript factionSlabPrefab;

        [SerializeField]
        protected TextMeshProUGUI noElectionsText;
        [SerializeField]
        protected TextMeshProUGUI selectLeaderText;
        [SerializeField]
        protected GameObject[] disableWhenNoElections;
        [SerializeField]
        protected TabsManagerScript tabsManager;

        protected Dictionary<CouncilmanInstance, CouncilmanSlabScript> optionSlabs = new Dictionary<CouncilmanInstance, CouncilmanSlabScript>();
        protected Dictionary<CouncilFactionType, CouncilFactionSlabScript> factionSlabs = new Dictionary<CouncilFactionType, CouncilFactionSlabScript>();

        protected CouncilManager councilManager;

        /// <summary>
        /// A missing manager permits closing; otherwise closing is blocked while the manager forces
        /// a councilman choice.
        /// </summary>
        private bool CanCloseWindow {
            get {
                return councilManager == null || !councilManager.IsForceSelectCouncilman;
            }
        }

        private void Update() {
            // Debug-only shortcut: Ctrl+Q rerolls the council members and redraws the window.
            if ( DebugSettings.Instance.enableDebugTools
                && InputManager.Instance.IsUnityKeyHeld( KeyCode.LeftControl )
                && InputManager.Instance.IsUnityKeyDown( KeyCode.Q) ) {
                councilManager.RefreshCouncilMembers();
                RefreshDisplay();
            }
        }

        public void Initialize( CouncilManager councilManager ) {
            Initialize( TextUtils.GetText( "windows.council-window.title" ) );
            this.councilManager = councilManager;
            // Removes faction slabs from a previous Initialize before creating one per faction.
            factionsParent.transform.DestroyChildren();
            foreach ( CouncilFactionType faction in councilManager.Factions) {
                CreateFactionSlab( faction );
            }
            tabsManager.Initialize( new TabsManagerScript.TabData[] {
                new TabsManagerScript.TabData() { title = TextUtils.GetText( "windows.city-info.title" ), onSelect = GetSwitchTabAction(() => SystemsManager.Instance.PanelManager.OpenCityInfoWindow(true) ) },
                new TabsManagerScript.TabData() { title = TextUtils.GetText( "windows.building-management.title" ), onSelect = GetSwitchTabAction(() => SystemsManager.Instance.PanelManager.OpenBuildingManagementWindow(true) ) },
                new TabsManagerScript.TabData() { title = TextUtils.GetText( "windows.council-window.title" ) }
            }, 2 );
            tabsManager.markSelectedWhenClickingTab = false;
        }

        public override void Open() {
            if ( councilManager.IsElectionsActive ) {
                GameUtils.ActivateTutorial( "council" );
                AudioManager.PlayClipAtCamera( "elections" );
            }
            base.Open();
        }

        /// <summary>
        /// Calls the base Close directly, skipping the forced-selection check in the override
        /// below.
        /// </summary>
        public void ForceClose() {
            base.Close();
        }

        public override void Close() {
            if ( !CanCloseWindow ) {
                Debug.LogError( "Can't Close" );
                GameUtils.ShowErrorMessageWithSound( TextUtils.GetText("windows.council-window.select-error-message"), "error" );
                // Refreshing again keeps the candidate list on screen so the player can still make
                // the required choice.
                RefreshDisplay();
                return;
            }
            base.Close();
        }

        /// <summary>
        /// Wraps a tab's open-window action so that it is refused while the window is not allowed
        /// to close.
        /// </summary>
        private Action GetSwitchTabAction(Action action) {
            return () => {
                if ( !CanCloseWindow ) {
                    GameUtils.ShowErrorMessageWithSound( TextUtils.GetText( "windows.council-window.select-error-message" ), "error" );
                } else {
                    action.Invoke();
                }
            };
        }

        protected override void RefreshDisplay() {
            base.RefreshDisplay();

            CouncilmanInstance activeCouncilman = councilManager.ActiveCouncilman;
            currentCouncilman.gameObject.SetActive( activeCouncilman != null );
            if ( activeCouncilman != null ) {
                currentCouncilman.Initialize( activeCouncilman );
            }
            // A needed selection shows the candidate widgets; otherwise noElectionsText shows
            // either the time to the next election or a prompt to grow the city.
            bool showSelectWindow = councilManager.IsNeedsSelectCouncilman;
            foreach ( GameObject obj in disableWhenNoElections ) {
                obj.SetActive( showSelectWindow );
            }
            noElectionsText.gameObject.SetActive( !showSelectWindow );
            if ( showSelectWindow ) {
                PopulateOptions();
            } else if ( councilManager.IsElectionsActive ) {
                // Converts seconds to whole cycles. For example, 170 s with a 60 s cycle gives
                // about 2.83, which is shown as 3.
                noElectionsText.text = TextUtils.GetText( "windows.council-window.next-elections", Mathf.RoundToInt( councilManager.TimeToNextElections / GameConfig.CycleTimeInSeconds ) );
            } else {
                noElectionsText.text = TextUtils.GetText( "windows.council-window.increase-size" );
            }

            foreach (CouncilFactionSlabScript slab in factionSlabs.Values) {
                slab.Refresh();
            }
        }

        protected List<CouncilmanInstance> GetPotentialCouncilmen() {
            return councilManager.GetPotentialCouncilmen();
        }

        /// <summary>
        /// Destroys and recreates every candidate slab on each call, so optionSlabs always matches
        /// the manager's current list.
        /// </summary>
        protected void PopulateOptions() {
            optionSlabs.Clear();
            potentialCouncilmen.transform.DestroyChildren();
            foreach (CouncilmanInstance option in GetPotentialCouncilmen() ) {
                CreateOptionSlab( option );
            }
        }

        protected void CreateOptionSlab(CouncilmanInstance option) {
            CouncilmanSlabScript slab = councilmanOptionPrefab.InstantiateChild( potentialCouncilmen.transform );
            slab.Initialize( option, GetActions(option));
            optionSlabs[option] = slab;
        }

        protected void CreateFactionSlab( CouncilFactionType faction ) {
            CouncilFactionSlabScript slab = factionSlabPrefab.InstantiateChild( factionsParent.transform );
            slab.Initialize( faction, councilManager );
            factionSlabs[faction] = slab;
        }

        protected UnityActions GetActions(CouncilmanInstance option) {
            return UnityActions.CreateLeftClick( () => {
                // One line per faction: the chosen candidate's faction shows ChosenInfluenceDelta
                // and every other faction shows NotChosenInfluenceDelta.
                string factionInfluenceDeltaText = string.Join( "\n", councilManager.Factions.Select(
                        x => x.Name + ": " + GameUtils.GetPlusMinusText( x == option.Faction ? councilManager.ChosenInfluenceDelta : councilManager.NotChosenInfluenceDelta, true ) ) );
                string messageText = TextUtils.FormatHighlight( TextUtils.GetText( "windows.council-window.leader-are-you-sure-text", option.Name, option.Type.Description, factionInfluenceDeltaText ), "#99EEFF" );
                PanelManagerScript.OpenYesNoWindow(
                    TextUtils.GetText( "windows.council-window.leader-are-you-sure-title", option.Name ),
                    messageText, null, (bool confirmed) => {
                        // Cancelling leaves the council unchanged; only a confirmed choice selects
                        // the head and redraws the window.
                        if ( confirmed ) {
                            councilManager.SelectedNewCouncilHead( option );
                            RefreshDisplay();
                        }
                    } );
            } );
        }
    }
}
