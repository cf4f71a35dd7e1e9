#!/usr/bin/env python3
"""Stand-in for SQL Server, for running the Access library where no SQL Server can be had.

It speaks the part of TDS 7.4 that System.Data.SqlClient sends (PRELOGIN without encryption,
LOGIN7 accepting any login, SQL batches, RPC calls of stored procedures and sp_executesql) and
hands the SQL to one SQLite database in memory, shared by all connections.

  python3 server.py PORT [SCRIPT.sql]

SCRIPT is run at start, in batches split by GO lines. A batch "CREATE PROCEDURE name @p type
[= default] [OUTPUT], ... AS body" keeps a procedure; its body's statements end with ";".
"SET @p = expr" and "RETURN expr" are evaluated, other statements run in SQLite with the
parameters bound by name (@p). OUTPUT parameters come back in the type the client declared for
them, converted from the procedure's value.
"""
import datetime
import decimal
import re
import socketserver
import sqlite3
import struct
import sys
import threading
import uuid

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS, code page 1252
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
EPOCH = datetime.datetime(1900, 1, 1)

sqlite3.register_adapter(decimal.Decimal, str)
sqlite3.register_adapter(datetime.datetime, lambda value: value.isoformat(" "))
sqlite3.register_adapter(uuid.UUID, str)
for name in ("DECIMAL", "NUMERIC", "MONEY"):
    sqlite3.register_converter(name, lambda data: decimal.Decimal(data.decode()))
for name in ("DATETIME", "DATE"):
    sqlite3.register_converter(name, lambda data: datetime.datetime.fromisoformat(data.decode()))
sqlite3.register_converter("BIT", lambda data: bool(int(data)))
sqlite3.register_converter("UNIQUEIDENTIFIER", lambda data: uuid.UUID(data.decode()))

db = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None,
                     detect_types=sqlite3.PARSE_DECLTYPES)
lock = threading.Lock()
procedures = {}


class SqlError(Exception):
    def __init__(self, number, message):
        super().__init__(message)
        self.number = number


# Types are kept as tuples: (kind,) or (kind, size) for int and float, (kind, scale) for decimal.
DECLARED = {"int": ("int", 4), "smallint": ("int", 2), "tinyint": ("int", 1), "bigint": ("int", 8),
            "bit": ("bit",), "real": ("float", 4), "float": ("float", 8), "datetime": ("datetime",),
            "date": ("datetime",), "uniqueidentifier": ("guid",), "varchar": ("varchar",),
            "char": ("varchar",), "varbinary": ("varbinary",), "money": ("decimal", 4)}


def declared_type(text):
    m = re.match(r"(\w+)\s*(?:\(\s*\w+\s*(?:,\s*(\d+))?\s*\))?", text)
    kind = m.group(1).lower()
    if kind in ("decimal", "numeric"):
        return ("decimal", int(m.group(2) or 0))
    return DECLARED.get(kind, ("nvarchar",))


def value_type(values):
    """The type of a result column, from the values SQLite gives for it."""
    values = [v for v in values if v is not None]
    first = values[0] if values else ""
    if isinstance(first, bool):
        return ("bit",)
    if isinstance(first, int):
        return ("int", 4 if all(-2 ** 31 <= int(v) < 2 ** 31 for v in values) else 8)
    if isinstance(first, float):
        return ("float", 8)
    if isinstance(first, decimal.Decimal):
        return ("decimal", max([0] + [-decimal.Decimal(v).as_tuple().exponent for v in values]))
    if isinstance(first, datetime.datetime):
        return ("datetime",)
    if isinstance(first, uuid.UUID):
        return ("guid",)
    if isinstance(first, bytes):
        return ("varbinary",)
    return ("nvarchar",)


def type_info(t):
    kind = t[0]
    if kind == "int":
        return bytes([0x26, t[1]])
    if kind == "bit":
        return bytes([0x68, 1])
    if kind == "float":
        return bytes([0x6D, t[1]])
    if kind == "decimal":
        return bytes([0x6A, 17, 38, t[1]])
    if kind == "datetime":
        return bytes([0x6F, 8])
    if kind == "guid":
        return bytes([0x24, 16])
    if kind == "varbinary":
        return b"\xa5" + struct.pack("<H", 8000)
    return (b"\xa7" if kind == "varchar" else b"\xe7") + struct.pack("<H", 8000) + COLLATION


def encode(t, value):
    kind = t[0]
    if value is None:
        return b"\xff\xff" if kind in ("nvarchar", "varchar", "varbinary") else b"\x00"
    if kind == "int":
        return bytes([t[1]]) + int(value).to_bytes(t[1], "little", signed=True)
    if kind == "bit":
        return bytes([1, 1 if int(value) else 0])
    if kind == "float":
        return bytes([t[1]]) + struct.pack("<f" if t[1] == 4 else "<d", float(value))
    if kind == "decimal":
        unscaled = int(decimal.Decimal(str(value)).scaleb(t[1]).to_integral_value())
        return bytes([17, 1 if unscaled >= 0 else 0]) + abs(unscaled).to_bytes(16, "little")
    if kind == "datetime":
        if not isinstance(value, datetime.datetime):
            value = datetime.datetime.fromisoformat(str(value))
        delta = value - EPOCH
        ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
        return struct.pack("<Bii", 8, delta.days, ticks)
    if kind == "guid":
        return b"\x10" + uuid.UUID(str(value)).bytes_le
    if kind == "varbinary":
        data = bytes(value)
    elif kind == "varchar":
        data = str(value).encode("cp1252", "replace")
    else:
        data = str(value).encode("utf-16-le")
    return struct.pack("<H", len(data[:8000])) + data[:8000]


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def us_varchar(text):
    return struct.pack("<H", len(text)) + text.encode("utf-16-le")


def done(token, status, rows=0, command=0):
    return struct.pack("<BHHQ", token, status, command, rows)


def error(err):
    body = struct.pack("<iBB", err.number, 1, 16) + us_varchar(str(err)) + b_varchar("sqlserver") \
        + b_varchar("") + struct.pack("<i", 1)
    return b"\xaa" + struct.pack("<H", len(body)) + body


def result_set(description, rows):
    types = [value_type([row[i] for row in rows]) for i in range(len(description))]
    out = b"\x81" + struct.pack("<H", len(types))
    for column, t in zip(description, types):
        out += struct.pack("<IH", 0, 0x0009) + type_info(t) + b_varchar(column[0])
    for row in rows:
        out += b"\xd1" + b"".join(encode(t, v) for t, v in zip(types, row))
    return out


class Reader:
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, n):
        self.pos += n
        return self.data[self.pos - n:self.pos]

    def unpack(self, fmt):
        value = struct.unpack_from(fmt, self.data, self.pos)[0]
        self.pos += struct.calcsize(fmt)
        return value

    def skip_headers(self):
        self.take(self.unpack("<I") - 4)


def read_param(r):
    """Reads one RPC parameter: (name, status, value, type as the client declared it)."""
    name = r.take(r.unpack("<B") * 2).decode("utf-16-le")
    status = r.unpack("<B")
    code = r.unpack("<B")
    if code in (0xE7, 0xA7, 0xEF, 0xAF, 0xA5, 0xAD):
        kind = ({0xA7: "varchar", 0xAF: "varchar", 0xA5: "varbinary", 0xAD: "varbinary"}.get(code, "nvarchar"),)
        maxlen = r.unpack("<H")
        if code not in (0xA5, 0xAD):
            r.take(5)
        if maxlen == 0xFFFF:  # (max) types come in chunks
            data = None if r.unpack("<Q") == 2 ** 64 - 1 else b""
            chunk = 0 if data is None else r.unpack("<I")
            while chunk:
                data += r.take(chunk)
                chunk = r.unpack("<I")
        else:
            length = r.unpack("<H")
            data = None if length == 0xFFFF else r.take(length)
        if data is None or code in (0xA5, 0xAD):
            return name, status, data, kind
        return name, status, data.decode("utf-16-le" if code in (0xE7, 0xEF) else "cp1252"), kind
    if code in (0x6A, 0x6C):
        _, _, scale = r.take(3)
        data = r.take(r.unpack("<B"))
        if not data:
            return name, status, None, ("decimal", scale)
        magnitude = decimal.Decimal(int.from_bytes(data[1:], "little")).scaleb(-scale)
        return name, status, magnitude if data[0] else -magnitude, ("decimal", scale)
    size = r.unpack("<B")
    data = r.take(r.unpack("<B"))
    if not data:
        value = None
    elif code == 0x26:
        value = int.from_bytes(data, "little", signed=True)
    elif code == 0x68:
        value = bool(data[0])
    elif code == 0x6D:
        value = struct.unpack("<f" if len(data) == 4 else "<d", data)[0]
    elif code == 0x6F:
        days, ticks = struct.unpack("<iI", data)
        value = EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
    elif code == 0x24:
        value = uuid.UUID(bytes_le=data)
    else:
        raise SqlError(8016, "Parameter %s has a type (0x%02X) this server does not read." % (name, code))
    kinds = {0x26: ("int", size), 0x68: ("bit",), 0x6D: ("float", size), 0x6F: ("datetime",), 0x24: ("guid",)}
    return name, status, value, kinds[code]


def statements(sql):
    """Splits SQL into statements at semicolons outside quotes and -- comments."""
    sql = re.sub(r"SCOPE_IDENTITY\(\)|@@IDENTITY", "last_insert_rowid()", sql, flags=re.I)
    found = re.findall(r"(?:'[^']*'|--[^\n]*|[^;'])+", sql)
    return [s.strip() for s in found if s.strip()]


def run(sql, env, token):
    """Runs one statement in SQLite; returns its result set, if any, and its DONE token."""
    cursor = db.execute(sql, env)
    if cursor.description:
        rows = cursor.fetchall()
        return result_set(cursor.description, rows) + done(token, DONE_MORE | DONE_COUNT, len(rows), 0xC1)
    if cursor.rowcount >= 0:
        return done(token, DONE_MORE | DONE_COUNT, cursor.rowcount)
    return done(token, DONE_MORE)


def evaluate(expression, env):
    return db.execute("SELECT " + expression, env).fetchone()[0]


def procedure_name(name):
    return re.sub(r"[\[\]]", "", name).split(".")[-1].lower()


def create_procedure(sql):
    m = re.match(r"\s*CREATE\s+PROC(?:EDURE)?\s+(\S+)\s+(.*?)\bAS\b(.*)$", sql, re.I | re.S)
    params = []
    for text in re.split(r",(?![^()]*\))", m.group(2)):
        if not text.strip():
            continue
        p = re.match(r"\s*@(\w+)\s+(\w+(?:\s*\([^)]*\))?)\s*(?:=\s*('(?:[^']|'')*'|[^\s,]+))?\s*(OUT|OUTPUT)?\s*$",
                     text, re.I)
        default = p.group(3)
        params.append((p.group(1), declared_type(p.group(2)), default is not None,
                       None if default is None else evaluate(default, {})))
    body = re.sub(r"^\s*BEGIN\b(.*)\bEND\s*;?\s*$", r"\1", m.group(3), flags=re.I | re.S)
    procedures[procedure_name(m.group(1))] = (m.group(1), params, statements(body))


def run_batch(sql):
    if re.match(r"\s*CREATE\s+PROC", sql, re.I):
        create_procedure(sql)
        return done(DONE, DONE_MORE)
    return b"".join(run(statement, {}, DONE) for statement in statements(sql))


def call_procedure(name, sent):
    if procedure_name(name) not in procedures:
        raise SqlError(2812, "Could not find stored procedure '%s'." % name)
    name, params, body = procedures[procedure_name(name)]
    given = {pname[1:].lower(): (status, value) for pname, status, value, _ in sent}
    names = {p[0].lower(): p[0] for p in params}
    for pname, _, _, _ in sent:
        if pname[1:].lower() not in names:
            raise SqlError(8145, "%s is not a parameter for procedure %s." % (pname, name))
    env, types = {}, {}
    for pname, ptype, has_default, default in params:
        status, value = given.get(pname.lower(), (2, None))
        if status & 2:  # not sent, or sent as "default"
            if not has_default:
                raise SqlError(201, "Procedure or function '%s' expects parameter '@%s', which was not "
                               "supplied." % (name, pname))
            value = default
        env[pname], types[pname] = value, ptype
    out, result = b"", 0
    for statement in body:
        assign = re.match(r"SET\s+@(\w+)\s*=\s*(.*)$", statement, re.I | re.S)
        leave = re.match(r"RETURN\b\s*(.*)$", statement, re.I | re.S)
        if assign:
            env[assign.group(1)] = evaluate(assign.group(2), env)
        elif leave:
            result = evaluate(leave.group(1), env) if leave.group(1) else 0
            break
        else:
            out += run(statement, env, DONEINPROC)
    out += b"\x79" + struct.pack("<i", int(result))
    for ordinal, (pname, status, _, client) in enumerate(sent):
        if status & 1:
            declared = names[pname[1:].lower()]
            try:
                value = encode(client, env[declared])
            except (ValueError, decimal.InvalidOperation):
                raise SqlError(8114, "Error converting data type %s to %s." % (types[declared][0], client[0]))
            out += b"\xac" + struct.pack("<H", ordinal) + b_varchar(pname) + struct.pack("<BIH", 1, 0, 0) \
                + type_info(client) + value
    return out


def execute_sql(sent):
    env = {pname[1:]: value for pname, _, value, _ in sent[2:]}
    return b"".join(run(statement, env, DONEINPROC) for statement in statements(sent[0][2])) \
        + b"\x79" + struct.pack("<i", 0)


def rpc(data):
    r = Reader(data)
    r.skip_headers()
    length = r.unpack("<H")
    if length == 0xFFFF:  # a procedure id: sp_executesql is the one sent
        r.take(2)
        name = "sp_executesql"
    else:
        name = r.take(length * 2).decode("utf-16-le")
    r.take(2)
    sent = []
    while r.pos < len(r.data):
        sent.append(read_param(r))
    if name.lower() == "sp_executesql":
        return execute_sql(sent) + done(DONEPROC, 0)
    return call_procedure(name, sent) + done(DONEPROC, 0)


def login_ack():
    out = b"\xe3" + struct.pack("<H", 3 + 2 * len("master")) + b"\x01" + b_varchar("master") + b_varchar("")
    out += b"\xe3" + struct.pack("<H", 8) + b"\x07\x05" + COLLATION + b"\x00"
    ack = b"\x01\x74\x00\x00\x04" + b_varchar("sqlserver") + bytes([15, 0, 0, 0])
    return out + b"\xad" + struct.pack("<H", len(ack)) + ack + done(DONE, 0)


def prelogin():
    options = [(0, bytes([15, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (4, b"\x00")]
    offset, head, body = 5 * len(options) + 1, b"", b""
    for token, value in options:
        head += struct.pack(">BHH", token, offset + len(body), len(value))
        body += value
    return head + b"\xff" + body


class Handler(socketserver.BaseRequestHandler):
    def receive(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, data):
        size, packet = 4088, 1
        for start in range(0, max(len(data), 1), size):
            chunk = data[start:start + size]
            last = start + size >= len(data)
            self.request.sendall(struct.pack(">BBHHBB", 4, 1 if last else 0, len(chunk) + 8, 0, packet, 0) + chunk)
            packet = (packet + 1) % 256

    def handle(self):
        while True:
            message, kind = b"", None
            while True:
                header = self.receive(8)
                if header is None:
                    return
                kind, status, length = struct.unpack(">BBH", header[:4])
                message += self.receive(length - 8)
                if status & 1:
                    break
            with lock:
                try:
                    if kind == 0x12:
                        reply = prelogin()
                    elif kind == 0x10:
                        reply = login_ack()
                    elif kind == 0x06:
                        reply = done(DONE, DONE_ATTN)
                    elif kind == 0x01:
                        r = Reader(message)
                        r.skip_headers()
                        reply = run_batch(r.data[r.pos:].decode("utf-16-le")) + done(DONE, 0)
                    else:
                        reply = rpc(message)
                except Exception as e:
                    if not isinstance(e, SqlError):
                        e = SqlError(50000, str(e))
                    reply = error(e) + done(DONE, DONE_ERROR)
            self.send(reply)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == "__main__":
    if len(sys.argv) > 2:
        with open(sys.argv[2], encoding="utf-8") as script:
            for batch in re.split(r"^\s*GO\s*$", script.read(), flags=re.I | re.M):
                run_batch(batch)
    with Server(("127.0.0.1", int(sys.argv[1])), Handler) as server:
        print("SQL Server stand-in listening on 127.0.0.1:%s" % sys.argv[1], flush=True)
        server.serve_forever()
