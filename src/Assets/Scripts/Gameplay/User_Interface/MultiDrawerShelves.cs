/*
 * Lays out a row of sliding drawer shelves and fits a shadow behind them. Step1ActivateShelves
 * picks shelves by type and chains their drawers as parent and child, each one drawer-button width
 * further along SignDeployDirection. Step2PopulateShelf then either rebinds a shelf's fixed
 * buttons or lines up the given generic buttons and sizes that shelf's container and tween to fit
 * them. Step2 must follow Step1, because activating a shelf clears its fixed buttons' targets.
 * LateUpdate stretches the back shadow each frame to reach the deepest active shelf, and
 * OnExtendRetractShelf toggles a clicked drawer while retracting the other active ones.
 */
using UnityEngine;
using System;

public class MultiDrawerShelves : MonoBehaviour
{
    public enum ShelfType
    {
        Cargo = 1,
        Devices,
        Modes,
        ForwardGuns = 10,
    }

    /// <summary>
    /// One shelf: its drawer, the back and frame sprites that are sized to its buttons, and any
    /// buttons fixed to it in the scene.
    /// </summary>
    [Serializable]
    public sealed class ShelfData
    {
        public ShelfType TypeShelf;
        public DrawerShelf Drawer;
        public Transform ContainerBack;
        public Transform ContainerFrame;

        [Space(5)]
        public ButtonGeneric[] FixedBttns;

        [Space(5)]
        public int DepthBttnsBack;


        public Transform Trans
        {
            get { return Drawer.transform; }
        }

        public Transform BttnsContainer
        {
            // The buttons container is taken to be the parent of ContainerBack, so generic buttons
            // placed there sit alongside the back sprite.
            get { return ContainerBack.parent; }
        }

        public bool IsExtended
        {
            get { return Drawer.IsExtended; }
        }

        public bool IsRetracted
        {
            get { return Drawer.IsRetracted; }
        }

        public bool IsActive
        {
            get { return Drawer.gameObject.activeSelf; }
        }

        public void SetActive(bool active)
        {
            // Every fixed button's target is cleared whether activating or deactivating, so these
            // buttons stay unbound until Step2PopulateShelf sets them.
            foreach (ButtonGeneric fb in FixedBttns)
            {
                fb.BttnMessage.target = null;
            }
            Drawer.gameObject.SetActive(active);
        }

        public void SetAsChildOf(Transform parent)
        {
           Drawer.transform.parent = parent;
        }

        public void SetAsChildOf(ShelfData shelf)
        {
            Drawer.transform.parent = shelf.Trans;
        }
    }


    [Space(5)]
    public ShelfData[] Shelves;

    [Space(5)]
    public ButtonGeneric[] GenericBttns;

    [Space(5)]
    public Transform BackShadow;

    [Space(5)]
    public float SignDeployDirection = -1f;

    public float DrawerBttnHalfDim = 27f;
    public float ContainerBackBorder = 13f;
    public float ContainerFrameBorder = 3f;
    public float GenericBttnHalfDim = 55f;
    public float BackShadowBorder = 7f;

    // update size and position of back shadow to adjust it to number of active button, so it's row ands with last drawer
    void LateUpdate()
    {
        if ( BackShadow != null && BackShadow.gameObject.activeSelf )
        {
            Vector3 deepestActiveElem = Vector3.zero;
            // find deepest active shelf layed out - it'll hold the deepest active drawer also
            for (int i = Shelves.Length - 1; i >= 0; i--)
            {
                if (Shelves[i].IsActive)
                {
                    deepestActiveElem = Shelves[i].Trans.position;
                    break;
                }
            }
            // Example with SignDeployDirection -1 and DrawerBttnHalfDim 27: a deepest shelf at
            // local x -162 gives X0 162, a shadow centre of -108 and a width of 162 + 14 = 176. If
            // no shelf is active, the point stays at the world origin.
            deepestActiveElem = transform.InverseTransformPoint(deepestActiveElem);
            float backShadowX0 = SignDeployDirection * deepestActiveElem.x;
            float backShadowX = SignDeployDirection * ( backShadowX0 + DrawerBttnHalfDim + DrawerBttnHalfDim ) * 0.5f;
            float backShadowScaleX = backShadowX0 + 2 * BackShadowBorder;
            Useful.ChangeTransformLocalPos(BackShadow, Useful.ElemName.X, backShadowX);
            Useful.ChangeTransformLocalScale(BackShadow, Useful.ElemName.X, backShadowScaleX);
        }
    }

    public ShelfData FindDrawerShelf(ShelfType shelfType)
    {
        // Returns null when no shelf has this type, and the callers below dereference the result,
        // so each requested type needs a matching entry in Shelves.
        return Array.Find<ShelfData>(Shelves, sd => sd.TypeShelf == shelfType);
    }

    public void Step1ActivateShelves(ArrayR<ShelfType> shelvesTypes)
    {
        DeactivateAllShelves();
        foreach (ShelfType type in shelvesTypes)
        {
            ShelfData shelf = FindDrawerShelf(type);
            shelf.SetActive(true);
            // floor of the container shouldn't be visible untill it is moved accordingly below...
            shelf.Drawer.Reset(true);
        }
        // Active shelves are chained in Shelves array order, not in shelvesTypes order. Each sits
        // 2 * DrawerBttnHalfDim (54 with defaults) from its parent toward SignDeployDirection,
        // which makes the last active shelf in the array the deepest one that LateUpdate looks
        // for.
        Transform parentForNewShelf = transform;
        // move active drawers into the desired layout / configuration in the UI
        foreach (ShelfData shelf in Shelves)
        {
            if (shelf.IsActive == true)
            {
                shelf.SetAsChildOf(parentForNewShelf);
                Useful.ChangeTransformLocalPos(shelf.Trans, Useful.ElemName.X, SignDeployDirection* DrawerBttnHalfDim * 2);
                parentForNewShelf = shelf.Trans;
            }
        }
        if (shelvesTypes.Count > 0)
        {
            BackShadow.gameObject.SetActive(true);
        }
    }

    public void Step2PopulateShelf(ShelfType shelfType, GameObject eventReceiver, ArrayR<ButtonGeneric> buttons)
    {
        ShelfData shelf = FindDrawerShelf(shelfType);
        // Case 1: handling a shelf with fixed buttons
        if (shelf.FixedBttns.Length > 0)
        {
            foreach (ButtonGeneric fixedBttn in shelf.FixedBttns)
            {
                fixedBttn.BttnMessage.target = eventReceiver;
            }
        }
        // Case 2: handling a shelf with buttons received as arg
        else
        {
            Transform bttnsContainer = shelf.BttnsContainer;
            int buttonsNum = buttons.Count;
            // Example with three buttons and the default sizes: the width is 3 * 110 + 13 = 343,
            // the container is centred 171.5 + 27 = 198.5 opposite the deploy sign, the back is
            // scaled to 343 and the frame to 333.
            float containerWidth = buttonsNum * (2 * GenericBttnHalfDim) + ContainerBackBorder;
            // adjust positions & scales for drawer, container back and container frame
            Useful.ChangeTransformLocalPos(bttnsContainer, Useful.ElemName.X, -SignDeployDirection * (containerWidth * 0.5f + DrawerBttnHalfDim));
            Useful.ChangeTransformLocalScale(shelf.ContainerBack, Useful.ElemName.X, containerWidth);
            Useful.ChangeTransformLocalScale(shelf.ContainerFrame, Useful.ElemName.X, containerWidth - ContainerBackBorder + ContainerFrameBorder);
            // prepare iteration values
            float x = -(buttonsNum - 1) * GenericBttnHalfDim;
            int i = 0;
            int depth = 0;
            // create places for each button in the container, set depth and event method
            while (i < buttonsNum)
            {
                ButtonGeneric bttn = buttons[i];
                bttn.transform.parent = bttnsContainer;
                Useful.ChangeTransformLocalPos(bttn.transform, Useful.ElemName.X, x);
                bttn.SetInteraction(eventReceiver, string.Empty, string.Empty);
                bttn.SetDepths(shelf.DepthBttnsBack);
                // prepare next iteration
                ++i;
                depth += 2;
                x += 2 * GenericBttnHalfDim;
            }
            // adjust the deploy/retract tween animations for the drawer
            TweenPosition tween = shelf.Drawer.Tweener as TweenPosition;
            // The drawer tweens from one drawer-button width out to that width plus the container
            // width, for example from -54 to -397 with three buttons and sign -1.
            tween.from = Useful.ChangeVector3(tween.from, Useful.ElemName.X, SignDeployDirection * ( 2 * DrawerBttnHalfDim ));
            tween.to = Useful.ChangeVector3(tween.to, Useful.ElemName.X, SignDeployDirection * (2 * DrawerBttnHalfDim + containerWidth) );
        }
    }

    public void DeactivateAllShelves()
    {
        // deactivate only generic buttons, because the others (fixed) should be inactive with their respective shelf
        foreach (ButtonGeneric genericBttn in GenericBttns)
        {
            // Moving the buttons back under this transform undoes any parenting to a shelf
            // container made by Step2PopulateShelf.
            genericBttn.transform.parent = transform;
            genericBttn.SetInteraction(null, string.Empty, string.Empty);
        }
        foreach (ShelfData shelf in Shelves)
        {
            shelf.SetActive(false);
            // Reparenting every shelf back to this transform breaks the chain built by
            // Step1ActivateShelves, so it can be rebuilt in a new order.
            shelf.SetAsChildOf(transform);
        }
        BackShadow.gameObject.SetActive(false);
    }

    void OnExtendRetractShelf(GameObject sender)
    {
        // The sender's parent must be a shelf drawer transform; clicks from anything else are
        // ignored.
        ShelfData subjectShelf = Array.Find<ShelfData>(Shelves, sd => sd.Trans == sender.transform.parent);
        if (subjectShelf != null)
        {
            subjectShelf.Drawer.OnExtendRetract();
            foreach (ShelfData shelf in Shelves)
            {
                if (shelf != subjectShelf && shelf.IsActive)
                {
                    shelf.Drawer.ExtendRetract(false);
                }
            }
        }
    }
}
