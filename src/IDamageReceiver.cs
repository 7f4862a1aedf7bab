// Receiver of the damage events of a Damageable (registered by name in its DamageEventReceivers).
public interface IDamageReceiver
{
    void OnApplyDamageEffect(Damageable.DamageData dmgData);
}
