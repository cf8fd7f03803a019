#!/usr/bin/env python3
"""Stand-in for the update service's publisher. Makes the root and publisher keys (RSA 2048) and a
self-signed TLS certificate for localhost once, then signs a package (a CallaRio.exe) into the
envelope the program reads: Trust signed by the root key, Payload (the manifest) by the publisher
key, RSA-PSS with SHA-256 and a 32-byte salt (openssl). The package and the envelope go to DIR/www,
which serve.py serves.
Usage: publish.py DIR PORT PACKAGE [CULTURE=NOTES ...]"""
import base64, datetime, hashlib, json, os, struct, subprocess, sys

folder, port, package = sys.argv[1], sys.argv[2], sys.argv[3]
notes = dict(argument.split("=", 1) for argument in sys.argv[4:])
path = lambda *name: os.path.join(folder, *name)
os.makedirs(path("www"), exist_ok=True)
now = datetime.datetime.now(datetime.timezone.utc).replace(microsecond=0)


def openssl(*arguments, data=None):
    return subprocess.run(["openssl", *arguments], input=data, stdout=subprocess.PIPE, check=True).stdout


def sign(key, data):
    return base64.b64encode(openssl("dgst", "-sha256", "-sign", path(key + ".key"), "-sigopt", "rsa_padding_mode:pss",
                                    "-sigopt", "rsa_pss_saltlen:32", data=data)).decode()


for key in ("root", "publisher"):
    if not os.path.exists(path(key + ".key")):
        openssl("genpkey", "-algorithm", "RSA", "-pkeyopt", "rsa_keygen_bits:2048", "-out", path(key + ".key"))
        openssl("pkey", "-in", path(key + ".key"), "-pubout", "-out", path(key + ".pub.pem"))
if not os.path.exists(path("cert.pem")):
    openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", path("tls.key"), "-out", path("cert.pem"),
            "-days", "365", "-subj", "/CN=localhost", "-addext", "subjectAltName=DNS:localhost")

# The trust document stays byte-identical within its epoch; one made anew takes a later epoch.
if not os.path.exists(path("trust.json")):
    trust = {"SchemaVersion": 1, "Product": "CallaRio", "Epoch": int(now.timestamp()),
             "PublisherKeyPem": open(path("publisher.pub.pem")).read(),
             "ExpiresAtUtc": (now + datetime.timedelta(days=365)).isoformat(), "MinSequence": 1, "MaxSequence": 2**31 - 1}
    open(path("trust.json"), "wb").write(json.dumps(trust).encode())
trust_bytes = open(path("trust.json"), "rb").read()
trust = json.loads(trust_bytes)

# Each release takes the next sequence after the one published before it.
envelope_path = path("www", "update.json")
sequence = 1
if os.path.exists(envelope_path):
    sequence = json.loads(base64.b64decode(json.load(open(envelope_path))["Payload"]))["Sequence"] + 1

# The version is the file version in the package's VS_FIXEDFILEINFO (the build's -p:Version).
data = open(package, "rb").read()
high, low = struct.unpack_from("<II", data, data.index(b"\xbd\x04\xef\xfe") + 8)
manifest = {"SchemaVersion": 2, "Product": "CallaRio", "Runtime": "win-x64", "PackageKind": "single-exe",
            "Sequence": sequence, "PublishedAtUtc": now.isoformat(),
            "ExpiresAtUtc": min(now + datetime.timedelta(days=30), datetime.datetime.fromisoformat(trust["ExpiresAtUtc"])).isoformat(),
            "Version": f"{high >> 16}.{high & 0xFFFF}.{low >> 16}.{low & 0xFFFF}",
            "DownloadUrl": f"https://localhost:{port}/CallaRio.exe", "Size": len(data),
            "Sha256": hashlib.sha256(data).hexdigest(), "Notes": notes}
payload = json.dumps(manifest).encode()
open(path("www", "CallaRio.exe"), "wb").write(data)
envelope = {"Trust": base64.b64encode(trust_bytes).decode(), "TrustSignature": sign("root", trust_bytes),
            "Payload": base64.b64encode(payload).decode(), "Signature": sign("publisher", payload)}
open(envelope_path, "w").write(json.dumps(envelope))
print(f"release {manifest['Version']}, sequence {sequence}: https://localhost:{port}/update.json")
