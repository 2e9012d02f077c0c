/*
 * Holds one configuration entry that carries its own RSA signing key and cached key blobs, and
 * round-trips it through an XML element. The Description and Level setters drop the cached blobs
 * when their value changes, and the blob getters rebuild them through KeyLoader.LoadKeyBlobs on
 * the next read. LoadFromXml and ReadXmlContent assign fields directly, while ToXmlString and
 * WriteXmlContent go through the properties, so writing can trigger blob loading. Secret parts
 * (description and private blob) are written only when includeSecrets is true.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Xml;


internal class SignedConfigEntry
{
    private string title;
    private string description;
    private int level;
    private bool isEnabled;
    private ConfigKind kind;
    private bool isActive;
    /// <summary>
    /// Created in the constructor and replaced whenever Description changes; ReadXmlContent loads
    /// key data into the existing instance rather than replacing it.
    /// </summary>
    private RSACryptoServiceProvider signingProvider;
    /// <summary>
    /// Null means not yet built; the getters ask KeyLoader to fill both blobs on demand.
    /// </summary>
    private byte[] publicKeyBlob;
    private byte[] privateKeyBlob;

    public string Title
    {
        get { return this.title; }
        set { this.title = value; }
    }

    public string Description
    {
        get { return this.description; }
        set
        {
            if (value != this.description)
            {
                this.description = value;
                // Changing the secret invalidates the cached key blobs and swaps in a fresh
                // provider from XmlCryptoHelper.CreateSigningProvider(), so anything derived from the old value is
                // rebuilt on next access; an equal value leaves all of this untouched.
                this.publicKeyBlob = null;
                this.signingProvider = XmlCryptoHelper.CreateSigningProvider();
                this.privateKeyBlob = null;
            }
        }
    }

    public int Level
    {
        get { return this.level; }
        set
        {
            // Values outside the inclusive range StateKeys.Get(7) to StateKeys.Get(8) are rejected
            // before any state changes.
            if ((value < StateKeys.Get(7)) || (value > StateKeys.Get(8)))
                throw new ArgumentOutOfRangeException(StringLookup.Get(35377), StringLookup.Get(35429));

            // Re-assigning the current level keeps the cached blobs, so only a real change forces
            // them to be rebuilt.
            if (value != this.level)
            {
                this.publicKeyBlob = null;
                this.privateKeyBlob = null;
                this.level = value;
            }
        }
    }

    public ConfigKind Kind
    {
        get { return this.kind; }
        set { this.kind = value; }
    }

    public bool IsEnabled
    {
        get { return this.isEnabled; }
        set { this.isEnabled = value; }
    }

    public bool IsActive
    {
        get { return this.isActive; }
        set { this.isActive = value; }
    }

    public int Priority
    {
        // Derived only from IsActive; there is no setter, so changing IsActive is the way to
        // change it.
        get { return this.isActive ? StateKeys.Get(10) : StateKeys.Get(9); }
    }

    internal RSACryptoServiceProvider SigningProvider
    {
        get { return this.signingProvider; }
    }

    /// <summary>
    /// Built lazily: when the cached blob is null, KeyLoader.LoadKeyBlobs(this) is asked to fill it, so
    /// callers should not rely on the field being set before this getter runs.
    /// </summary>
    internal byte[] PublicKeyBlob
    {
        get
        {
            if (this.publicKeyBlob == null)
                KeyLoader.LoadKeyBlobs(this);

            return this.publicKeyBlob;
        }
        set { this.publicKeyBlob = value; }
    }

    internal byte[] PrivateKeyBlob
    {
        get
        {
            if (this.privateKeyBlob == null)
                KeyLoader.LoadKeyBlobs(this);

            return this.privateKeyBlob;
        }
        set { this.privateKeyBlob = value; }
    }


    public virtual void LoadFromXml(string xml)
    {
        // The string is parsed as an element fragment, so it must hold a single element whose
        // children ReadXmlContent understands.
        XmlTextReader reader = new XmlTextReader(xml, XmlNodeType.Element, null);
        // With no resolver, external resources referenced from the XML are not fetched during
        // parsing.
        reader.XmlResolver = null;
        this.ReadXmlContent(reader);
        reader.Close();
    }

    public virtual string ToXmlString(bool includeSecrets)
    {
        StringWriter stringWriter = new StringWriter();
        XmlTextWriter writer = new XmlTextWriter(stringWriter);
        this.WriteXmlContent(writer, includeSecrets);
        // The text is taken from the StringWriter before either writer is closed.
        string result = stringWriter.ToString();
        writer.Close();
        stringWriter.Close();
        return result;
    }

    public virtual void ReadXmlContent(XmlReader reader)
    {
        // The wrapper element is consumed without checking its name; only its children are
        // validated.
        reader.ReadStartElement();
        while (reader.IsStartElement())
        {
            // Children may come in any order, and any child that is absent leaves the current
            // field value unchanged.
            string name = reader.Name;
            // Fields are set directly, bypassing the property setters, so a level outside the
            // Level range is accepted and cached blobs are not cleared. int.Parse uses the
            // invariant culture, bool.Parse throws on anything other than true/false text, and
            // Enum.Parse throws on an unknown name.
            if (name == StringLookup.Get(35216))
                this.title = reader.ReadElementString();
            else if (name == StringLookup.Get(35122))
                this.description = reader.ReadElementString();
            else if (name == StringLookup.Get(35207))
                XmlCryptoHelper.ReadSigningKey(this.signingProvider, reader, StringLookup.Get(35207));
            else if (name == StringLookup.Get(35106))
                this.publicKeyBlob = XmlCryptoHelper.ReadKeyBlob(reader, StringLookup.Get(35106));
            else if (name == StringLookup.Get(35096))
                this.privateKeyBlob = XmlCryptoHelper.ReadKeyBlob(reader, StringLookup.Get(35096));
            else if (name == StringLookup.Get(35316))
                this.level = int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
            else if (name == StringLookup.Get(35177))
                this.isEnabled = bool.Parse(reader.ReadElementString());
            else if (name == StringLookup.Get(34997))
                this.kind = (ConfigKind)Enum.Parse(typeof(ConfigKind), reader.ReadElementString());
            else if (name == StringLookup.Get(34978))
                this.isActive = bool.Parse(reader.ReadElementString());
            else
                throw new InvalidOperationException(string.Format(StringLookup.Get(35060), reader.Name));
        }

        // Consumes the wrapper's end tag, leaving the reader after the whole entry.
        reader.ReadEndElement();
    }

    public virtual void WriteXmlContent(XmlWriter writer, bool includeSecrets)
    {
        writer.WriteStartElement(StringLookup.Get(36846));
        writer.WriteElementString(StringLookup.Get(36632), this.Title);
        if (includeSecrets)
            writer.WriteElementString(StringLookup.Get(36621), this.Description);

        XmlCryptoHelper.WriteSigningKey(this.SigningProvider, writer, StringLookup.Get(36733), includeSecrets);
        // Reading PublicKeyBlob and PrivateKeyBlob here goes through the lazy getters, so writing
        // can trigger key generation; the private blob is written only with includeSecrets.
        writer.WriteElementString(StringLookup.Get(36713), Convert.ToBase64String(this.PublicKeyBlob));
        if (includeSecrets)
            writer.WriteElementString(StringLookup.Get(36677), Convert.ToBase64String(this.PrivateKeyBlob));
        writer.WriteElementString(StringLookup.Get(36697), this.Level.ToString(CultureInfo.InvariantCulture));
        // Optional elements are written only when they differ from the constructor defaults:
        // IsEnabled when true, Kind when not default, IsActive when false. Reading into a fresh
        // instance therefore restores them, e.g. an entry with IsActive false writes False, and a
        // new entry (which starts true) reads it back as false.
        if (this.IsEnabled)
            writer.WriteElementString(StringLookup.Get(36532), this.IsEnabled.ToString(CultureInfo.InvariantCulture));

        if (this.Kind != default(ConfigKind))
            writer.WriteElementString(StringLookup.Get(36497), this.Kind.ToString());

        if (!this.IsActive)
            writer.WriteElementString(StringLookup.Get(36508), this.IsActive.ToString(CultureInfo.InvariantCulture));

        writer.WriteEndElement();
    }

    public SignedConfigEntry()
    {
        // Level starts at the lower bound of the range the Level setter accepts.
        this.level = StateKeys.Get(7);
        this.isActive = true;
        this.signingProvider = XmlCryptoHelper.CreateSigningProvider();
    }
}
